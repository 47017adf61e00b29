// Stand-in for ComDocumentAIKit, the OCR, layout analysis and table recognition library that the
// conversion library (004) calls. It holds only the members 004 calls. OCR hands the image to Tesseract
// (the tesseract command of Debian's tesseract-ocr), which does that work. Layout analysis and table
// recognition are not rebuilt (no served package labels page regions or rebuilds tables from an image):
// they find nothing. AddLicense always refuses.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace ComDocumentAIKit
{
    public class ComDocumentAIResult
    {
        public enum ErrorCode
        {
            Success = 0,
            LicenseInvalid = -2,
            PredictFailed = -3
        }

        public class OCRResult
        {
            public int[] boxes = new int[8];
            public string text = "";
            public float rec_scores;
        }

        public class DetectionResult
        {
            public float[] boxes = new float[4];
            public string labels = "";
            public float scores;
        }

        public class TableRecResult
        {
            public string json_str = "{}";
        }
    }

    public class ComDocumentAIOCR
    {
        public enum Language
        {
            ChineseChineseAndEnglish
        }

        // Tesseract's names of the languages.
        static readonly Dictionary<Language, string> TesseractLanguages = new Dictionary<Language, string>
        {
            [Language.ChineseChineseAndEnglish] = "chi_sim+eng"
        };

        readonly Language language;

        internal ComDocumentAIOCR(Language language)
        {
            this.language = language;
        }

        // One result per text line that Tesseract recognizes in the image: the line's four corners in image
        // pixels, clockwise from the top-left, its words, and their mean confidence (0..1).
        public List<ComDocumentAIResult.OCRResult> Predict(string imagePath, out ComDocumentAIResult.ErrorCode errorCode)
        {
            var lines = new List<ComDocumentAIResult.OCRResult>();
            string tsv;
            errorCode = ComDocumentAIResult.ErrorCode.PredictFailed;
            var start = new ProcessStartInfo("tesseract", "\"" + imagePath + "\" stdout -l " + TesseractLanguages[language] + " tsv")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            try
            {
                using (Process tesseract = Process.Start(start))
                {
                    tesseract.StandardError.ReadToEndAsync();
                    tsv = tesseract.StandardOutput.ReadToEnd();
                    tesseract.WaitForExit();
                    if (tesseract.ExitCode != 0)
                    {
                        return lines;
                    }
                }
            }
            catch (Win32Exception)
            {
                return lines;
            }
            errorCode = ComDocumentAIResult.ErrorCode.Success;

            // Columns: level page block paragraph line word left top width height confidence text; level 5 is a word.
            string lineKey = null;
            int words = 0;
            foreach (string row in tsv.Split('\n'))
            {
                string[] f = row.TrimEnd('\r').Split('\t');
                if (f.Length < 12 || f[0] != "5" || f[11].Trim().Length == 0)
                {
                    continue;
                }
                int left = int.Parse(f[6]), top = int.Parse(f[7]), right = left + int.Parse(f[8]), bottom = top + int.Parse(f[9]);
                float confidence = float.Parse(f[10], CultureInfo.InvariantCulture) / 100;
                if (f[2] + "." + f[3] + "." + f[4] != lineKey)
                {
                    lineKey = f[2] + "." + f[3] + "." + f[4];
                    words = 1;
                    lines.Add(new ComDocumentAIResult.OCRResult { boxes = new[] { left, top, right, top, right, bottom, left, bottom }, text = f[11], rec_scores = confidence });
                    continue;
                }
                ComDocumentAIResult.OCRResult line = lines[lines.Count - 1];
                int[] b = line.boxes;
                b[0] = b[6] = Math.Min(b[0], left);
                b[1] = b[3] = Math.Min(b[1], top);
                b[2] = b[4] = Math.Max(b[2], right);
                b[5] = b[7] = Math.Max(b[5], bottom);
                line.text += " " + f[11];
                line.rec_scores = (line.rec_scores * words + confidence) / ++words;
            }
            return lines;
        }
    }

    public class ComDocumentAIDetection
    {
        public List<ComDocumentAIResult.DetectionResult> LayoutAnalysis(string imagePath, out ComDocumentAIResult.ErrorCode errorCode)
        {
            errorCode = ComDocumentAIResult.ErrorCode.Success;
            return new List<ComDocumentAIResult.DetectionResult>();
        }
    }

    public class ComDocumentAITableRec
    {
        public enum TableType
        {
            Excel
        }

        public List<ComDocumentAIResult.TableRecResult> Predict(string imagePath, bool p1, bool p2, TableType tableType, out ComDocumentAIResult.ErrorCode errorCode)
        {
            errorCode = ComDocumentAIResult.ErrorCode.Success;
            return new List<ComDocumentAIResult.TableRecResult>();
        }
    }

    public static class ComDocumentAIHelper
    {
        // There is no native recognition library behind this stand-in: the folder given is the whole of it.
        public static bool LoadNativeLibrary(string folder)
        {
            return Directory.Exists(folder);
        }

        // The licence of the OCR library is never granted by the stand-in.
        public static ComDocumentAIResult.ErrorCode AddLicense(string key)
        {
            return ComDocumentAIResult.ErrorCode.LicenseInvalid;
        }

        public static ComDocumentAIDetection GetDocumentAIDetection(string modelDir)
        {
            return new ComDocumentAIDetection();
        }

        public static ComDocumentAIOCR GetDocumentAIOCR(string modelDir, ComDocumentAIOCR.Language language)
        {
            return new ComDocumentAIOCR(language);
        }

        public static ComDocumentAITableRec GetDocumentAITableRec(string modelDir)
        {
            return new ComDocumentAITableRec();
        }
    }
}
