// Stand-in for ComDocumentAIKit, the OCR, layout analysis and table recognition library that the
// conversion library (004) calls. It holds only the members 004 calls. No recognition engine is
// rebuilt here, so every recognition finds nothing; AddLicense always refuses.
using System.Collections.Generic;
using System.IO;

namespace ComDocumentAIKit
{
    public class ComDocumentAIResult
    {
        public enum ErrorCode
        {
            Success = 0,
            LicenseInvalid = -2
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

        public List<ComDocumentAIResult.OCRResult> Predict(string imagePath, out ComDocumentAIResult.ErrorCode errorCode)
        {
            errorCode = ComDocumentAIResult.ErrorCode.Success;
            return new List<ComDocumentAIResult.OCRResult>();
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
            return new ComDocumentAIOCR();
        }

        public static ComDocumentAITableRec GetDocumentAITableRec(string modelDir)
        {
            return new ComDocumentAITableRec();
        }
    }
}
