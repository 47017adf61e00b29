using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using ComDocumentAIKit;
using RenvoNor.Converter;
using RenvoNor.Options;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenvoNor.Tests
{
    public class ConversionTests : IDisposable
    {
        // The folder of the native stand-ins (stubs/build/lib); InitLibrary looks for its x64 (x86) subfolder.
        static readonly string LibraryFolder = FindLibraryFolder();
        readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "renvonor-" + Guid.NewGuid().ToString("N"))).FullName;
        readonly List<int> progress = new List<int>();

        public ConversionTests()
        {
            Assert.True(CPDFConverter.InitLibrary(LibraryFolder));
            StandIn_SetLicensedForTests(true);
        }

        // The engine's stand-in refuses every licence, and every conversion until one was verified:
        // this is the tests' own call that starts them behind the check.
        [DllImport("CPDFConverterNative.dll")]
        static extern void StandIn_SetLicensedForTests(bool licensed);

        // The OCR library refuses its licence too: the tests' own call sets the conversion library's OCR state behind it.
        static void SetOcrLicensed(bool licensed)
        {
            const BindingFlags Static = BindingFlags.NonPublic | BindingFlags.Static;
            typeof(CPDFConverter).GetField("IsAllowOCR", Static).SetValue(null, licensed);
            typeof(CPDFConverter).GetField("ocrErr", Static).SetValue(null, licensed ? ComDocumentAIResult.ErrorCode.Success : ComDocumentAIResult.ErrorCode.LicenseInvalid);
            typeof(CPDFConverter).GetField("isLoadedOCR", Static).SetValue(null, false);
        }

        public void Dispose() => Directory.Delete(folder, true);

        static string FindLibraryFolder()
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string lib = Path.Combine(dir.FullName, "stubs", "build", "lib");
                if (Directory.Exists(lib)) return lib;
            }
            throw new DirectoryNotFoundException("stubs/build/lib: build the native stand-ins first");
        }

        string TwoPages() => TestPdf.Write(folder, null, "Hello page one", "Hello page two");

        static string Text(string path) => Encoding.UTF8.GetString(File.ReadAllBytes(path));

        [Fact]
        public void LoadLibraryAndVerifyLicence()
        {
            Assert.False(CPDFConverter.InitLibrary(folder));
            Assert.Equal(ConvertError.e_ErrLibraryNotLoad, CPDFConverter.LicenseVerify("any key"));

            Assert.True(CPDFConverter.InitLibrary(LibraryFolder));
            Assert.Equal(ConvertError.e_ErrLicenseInvalid, CPDFConverter.LicenseVerify("any key"));
        }

        [Fact]
        public void ConversionWithoutLicenceIsRefused()
        {
            StandIn_SetLicensedForTests(false);
            Assert.Equal(ConvertError.e_ErrLicenseInvalid, CPDFConverter.LicenseVerify("any key"));
            string name = "out";
            var converter = (CPDFConverterTxt)CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypeTxt, TwoPages());
            Assert.Equal(ConvertError.e_ErrLicenseUninitialized, converter.Convert(folder, ref name, null));
        }

        [Fact]
        public void PageCount()
        {
            Assert.Equal(2, CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypeTxt, TwoPages()).GetPagesCount());
            Assert.Equal(1, CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypeTxt, TestPdf.Write(folder, "secret", "Hidden"), "secret").GetPagesCount());
            string image = Path.Combine(folder, "scan.png");
            File.WriteAllBytes(image, new byte[] { 0x89, 0x50, 0x4E, 0x47 });
            Assert.Equal(1, CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypeTxt, image).GetPagesCount());
        }

        [Fact]
        public void ConvertToWord()
        {
            var converter = (CPDFConverterWord)CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypeWord, TwoPages());
            string name = "out";
            Assert.Equal(ConvertError.e_ErrSuccess, converter.Convert(folder, ref name, new CPDFConvertWordOptions(), new[] { 2 }, progress.Add));
            string docx = Text(Path.Combine(folder, "out.docx"));
            Assert.Contains("word/document.xml", docx);
            Assert.Contains("Hello page two", docx);
            Assert.DoesNotContain("Hello page one", docx);
            Assert.Equal(new[] { 2 }, progress);
        }

        [Fact]
        public void ConvertToPPT()
        {
            var converter = (CPDFConverterPPT)CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypePPT, TwoPages());
            string name = "out";
            Assert.Equal(ConvertError.e_ErrSuccess, converter.Convert(folder, ref name, new CPDFConvertPPTOptions(), null, progress.Add));
            string pptx = Text(Path.Combine(folder, "out.pptx"));
            Assert.Contains("ppt/slides/slide2.xml", pptx);
            Assert.Contains("Hello page one", pptx);
            Assert.Equal(new[] { 1, 2 }, progress);
        }

        [Fact]
        public void ConvertToExcel()
        {
            var converter = (CPDFConverterExcel)CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypeExcel, TwoPages());
            string perPage = "pages", single = "single";
            Assert.Equal(ConvertError.e_ErrSuccess, converter.Convert(folder, ref perPage, new CPDFConvertExcelOptions(), null, progress.Add));
            var options = new CPDFConvertExcelOptions { WorksheetOpts = WorksheetOptions.ForTheDocument, ContentOpts = ContentOptions.OnlyText };
            Assert.Equal(ConvertError.e_ErrSuccess, converter.Convert(folder, ref single, options));
            Assert.Contains("xl/worksheets/sheet2.xml", Text(Path.Combine(folder, "pages.xlsx")));
            string xlsx = Text(Path.Combine(folder, "single.xlsx"));
            Assert.DoesNotContain("sheet2.xml", xlsx);
            Assert.Contains("Hello page two", xlsx);
            Assert.Equal(new[] { 1, 2 }, progress);
        }

        [Fact]
        public void ConvertToCsv()
        {
            var converter = (CPDFConverterCsv)CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypeCsv, TwoPages());
            string merged = "out", perPage = "out";
            Assert.Equal(ConvertError.e_ErrSuccess, converter.Convert(folder, ref merged, new CPDFConvertCsvOptions { IsMergeCSV = true }, null, progress.Add));
            Assert.Equal("\"Hello page one\"\r\n\"Hello page two\"\r\n", Text(Path.Combine(folder, "out.csv")));
            Assert.Equal(ConvertError.e_ErrSuccess, converter.Convert(folder, ref perPage, new CPDFConvertCsvOptions()));
            Assert.Contains("out_2.csv", Text(Path.Combine(folder, "out.zip")));
            Assert.Equal(new[] { 1, 2 }, progress);
        }

        [Fact]
        public void ConvertToTxt()
        {
            var converter = (CPDFConverterTxt)CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypeTxt, TwoPages());
            string name = "out";
            Assert.Equal(ConvertError.e_ErrSuccess, converter.Convert(folder, ref name, new CPDFConvertTxtOptions(), null, progress.Add));
            Assert.Equal("Hello page one\n\nHello page two\n", Text(Path.Combine(folder, "out.txt")));
            Assert.Equal(new[] { 1, 2 }, progress);
        }

        [Fact]
        public void ConvertToRtf()
        {
            var converter = (CPDFConverterRTF)CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypeRtf, TwoPages());
            string name = "out";
            Assert.Equal(ConvertError.e_ErrSuccess, converter.Convert(folder, ref name, new CPDFConvertRTFOptions(), null, progress.Add));
            string rtf = Text(Path.Combine(folder, "out.rtf"));
            Assert.StartsWith("{\\rtf1", rtf);
            Assert.Contains("Hello page one\\par", rtf);
            Assert.Equal(new[] { 1, 2 }, progress);
        }

        [Fact]
        public void ConvertToHtml()
        {
            var converter = (CPDFConverterHTML)CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypeHtml, TwoPages());
            string single = "single", multiple = "multiple";
            Assert.Equal(ConvertError.e_ErrSuccess, converter.Convert(folder, ref single, new CPDFConvertHTMLOptions(), null, progress.Add));
            Assert.Contains("<p>Hello page two</p>", Text(Path.Combine(folder, "single.html")));
            var options = new CPDFConvertHTMLOptions { PageAndNavigationPaneOpts = PageAndNavigationPaneOptions.MultiplePages };
            Assert.Equal(ConvertError.e_ErrSuccess, converter.Convert(folder, ref multiple, options));
            Assert.Contains("href=\"multiple_2.html\"", Text(Path.Combine(folder, "multiple.html")));
            Assert.Contains("<p>Hello page two</p>", Text(Path.Combine(folder, "multiple_2.html")));
            Assert.Equal(new[] { 1, 2 }, progress);
        }

        [Fact]
        public void ConvertToImages()
        {
            var converter = (CPDFConverterImg)CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypeImg, TwoPages());
            string png = "png", jpg = "jpg";
            Assert.Equal(ConvertError.e_ErrSuccess, converter.Convert(folder, ref png, new CPDFConvertImgOptions { ImageDpi = 144 }, null, progress.Add));
            byte[] image = File.ReadAllBytes(Path.Combine(folder, "png", "png_2.png"));
            Assert.Equal(1224, (image[16] << 24) | (image[17] << 16) | (image[18] << 8) | image[19]);
            Assert.Equal(ConvertError.e_ErrSuccess, converter.Convert(folder, ref jpg, new CPDFConvertImgOptions { ImageType = ImgType.JPEG }, new[] { 1 }));
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, new ArraySegment<byte>(File.ReadAllBytes(Path.Combine(folder, "jpg", "jpg_1.jpg")), 0, 2));
            Assert.Equal(new[] { 1, 2 }, progress);
        }

        [Fact]
        public void ConvertToJson()
        {
            string pdf = TwoPages();
            foreach (var type in new[] { CPDFConvertType.CPDFConvertTypeJsonTable, CPDFConvertType.CPDFConvertTypeJsonText, CPDFConvertType.CPDFConvertTypeJsonPDF })
            {
                dynamic converter = CPDFConvertFactroy.CreateConverter(type, pdf);
                string name = type.ToString();
                Assert.Equal(ConvertError.e_ErrSuccess, (ConvertError)converter.Convert(folder, ref name, new CPDFConvertJsonOptions(), null, (OnProgress)progress.Add));
                var json = Newtonsoft.Json.Linq.JObject.Parse(Text(Path.Combine(folder, name + ".json")));
                Assert.Contains("Hello page two", json.ToString());
                Assert.Equal(type != CPDFConvertType.CPDFConvertTypeJsonText, json["pages"][1]["tables"] != null);
                Assert.Equal(type != CPDFConvertType.CPDFConvertTypeJsonTable, json["pages"][1]["lines"] != null);
            }
            Assert.Equal(new[] { 1, 2, 1, 2, 1, 2 }, progress);
        }

        [Fact]
        public void ConvertToSearchablePdf()
        {
            var converter = (CPDFConverterSearchablePDF)CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypePDFSearchable, TestPdf.Write(folder, "secret", "Hidden", "Shown"), "secret");
            string name = "out";
            // The OCR library is not licensed here: the PDF is written from the pages' own text, and that is reported.
            Assert.Equal(ConvertError.e_ErrOCRFailure, converter.Convert(folder, ref name, new CPDFConvertPDFSearchableOptions(), new[] { 2 }, progress.Add));
            string output = Path.Combine(folder, "out.pdf");
            Assert.Equal(1, CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypeTxt, output).GetPagesCount());
            string text = "text";
            ((CPDFConverterTxt)CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypeTxt, output)).Convert(folder, ref text, null);
            Assert.Equal("Shown\n", Text(Path.Combine(folder, "text.txt")));
            Assert.Equal(new[] { 2 }, progress);
        }

        // A scanned page: the words drawn into a bitmap, the bitmap the page's only content.
        string ScannedPage(string words)
        {
            using (var bitmap = new Bitmap(1200, 200))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, 40, GraphicsUnit.Pixel))
            using (var jpeg = new MemoryStream())
            {
                graphics.Clear(Color.White);
                graphics.DrawString(words, font, Brushes.Black, 40, 70);
                bitmap.Save(jpeg, ImageFormat.Jpeg);
                return TestPdf.WriteScan(folder, jpeg.ToArray(), bitmap.Width, bitmap.Height);
            }
        }

        [Fact]
        public void OcrOfAScannedPage()
        {
            string scan = ScannedPage("Orchard Meadow River");
            Assert.False(CPDFConverter.InitOCRLibrary(folder));
            SetOcrLicensed(true);
            try
            {
                string txt = "txt", searchable = "searchable", twoPages = "twoPages", text = "text";
                var options = new CPDFConvertTxtOptions { IsAllowOCR = true };
                Assert.Equal(ConvertError.e_ErrSuccess, ((CPDFConverterTxt)CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypeTxt, scan)).Convert(folder, ref txt, options));
                Assert.Equal("Orchard Meadow River\n", Text(Path.Combine(folder, "txt.txt")));
                // A page that has text too gets the recognized lines in place of its own, not both.
                Assert.Equal(ConvertError.e_ErrSuccess, ((CPDFConverterTxt)CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypeTxt, TwoPages())).Convert(folder, ref twoPages, options));
                Assert.Equal("Hello page one\n\nHello page two\n", Text(Path.Combine(folder, "twoPages.txt")));

                var converter = (CPDFConverterSearchablePDF)CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypePDFSearchable, scan);
                Assert.Equal(ConvertError.e_ErrSuccess, converter.Convert(folder, ref searchable, new CPDFConvertPDFSearchableOptions()));
                ((CPDFConverterTxt)CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypeTxt, Path.Combine(folder, "searchable.pdf"))).Convert(folder, ref text, null);
                Assert.Equal("Orchard Meadow River\n", Text(Path.Combine(folder, "text.txt")));
            }
            finally
            {
                SetOcrLicensed(false);
            }
        }

        [Fact]
        public void CancelDuringConversion()
        {
            var converter = (CPDFConverterTxt)CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypeTxt, TwoPages());
            string name = "out";
            Assert.Equal(ConvertError.e_ErrCancel, converter.Convert(folder, ref name, null, null, page => { progress.Add(page); converter.Cancel(); }));
            Assert.Equal(new[] { 1 }, progress);
            Assert.False(File.Exists(Path.Combine(folder, "out.txt")));
            Assert.False(converter.IsConverting);
        }

        [Fact]
        public void OcrWithoutOcrLicenceConvertsWithoutOcr()
        {
            Assert.False(CPDFConverter.InitOCRLibrary(folder));
            var converter = (CPDFConverterTxt)CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypeTxt, TwoPages());
            string name = "out";
            Assert.Equal(ConvertError.e_ErrOCRFailure, converter.Convert(folder, ref name, new CPDFConvertTxtOptions { IsAllowOCR = true }));
            Assert.Contains("Hello page one", Text(Path.Combine(folder, "out.txt")));
        }

        [Fact]
        public void ExistingOutputIsKeptAndANumberedNameIsUsed()
        {
            var converter = (CPDFConverterTxt)CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypeTxt, TwoPages());
            File.WriteAllText(Path.Combine(folder, "out.txt"), "keep");
            string name = "out";
            Assert.Equal(ConvertError.e_ErrSuccess, converter.Convert(folder, ref name, null));
            Assert.Equal("out-1", name);
            Assert.Equal("keep", File.ReadAllText(Path.Combine(folder, "out.txt")));
        }

        [Fact]
        public void WrongPasswordMissingFileOrNotAPdfHasNoPagesAndItsError()
        {
            var wrongPassword = (CPDFConverterTxt)CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypeTxt, TestPdf.Write(folder, "secret", "Hidden"), "wrong");
            Assert.Equal(0, wrongPassword.GetPagesCount());
            string name = "out";
            Assert.Equal(ConvertError.e_ErrPDFPassword, wrongPassword.Convert(folder, ref name, null, new[] { 1 }));
            var missing = (CPDFConverterTxt)CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypeTxt, Path.Combine(folder, "missing.pdf"));
            Assert.Equal(0, missing.GetPagesCount());
            Assert.Equal(ConvertError.e_ErrFile, missing.Convert(folder, ref name, null));
            File.WriteAllText(Path.Combine(folder, "notes.pdf"), "not a PDF");
            Assert.Equal(ConvertError.e_ErrPDFFormat, ((CPDFConverterTxt)CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypeTxt, Path.Combine(folder, "notes.pdf"))).Convert(folder, ref name, null));
        }

        [Fact]
        public void FailedWriteIsAnIOError()
        {
            var converter = (CPDFConverterTxt)CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypeTxt, TwoPages());
            string name = "out";
            Assert.Equal(ConvertError.e_ErrIO, converter.Convert(Path.Combine(folder, "missing"), ref name, null));
        }

        [Fact]
        public void PagesOutsideTheDocumentAreLeftOut()
        {
            var converter = (CPDFConverterTxt)CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypeTxt, TwoPages());
            string name = "out";
            Assert.Equal(ConvertError.e_ErrPDFPage, converter.Convert(folder, ref name, null, new[] { 0, 5 }));
            Assert.Equal(ConvertError.e_ErrSuccess, converter.Convert(folder, ref name, null, new[] { 2, 0, 2, 1 }, progress.Add));
            Assert.Equal(new[] { 1, 2 }, progress);
        }
    }
}
