using System.Drawing;
using System.IO;
using System.Linq;
using GalleFen.PDFDocument;
using GalleFen.PDFWatermark;
using Xunit;

namespace GalleFen.Desk.Tests
{
    public class ConvertTests
    {
        private static string NewFolder()
        {
            return Directory.CreateDirectory(TestPdf.TempPath("")).FullName;
        }

        [Fact]
        public void PdfToImageWritesAnImagePerPageInTheRange()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("page 1 text", "page 2 text", "page 3 text"));
            string dir = NewFolder();
            Assert.True(document.PdfToImage("1,3", dir));
            Assert.Equal(new[] { "page_1.png", "page_3.png" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n));
            using (var image = new Bitmap(Path.Combine(dir, "page_3.png")))
                Assert.Equal(new Size(794, 1123), image.Size);
            document.Release();
        }

        [Fact]
        public void PdfToTextWritesThePagesText()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("page 1 text", "page 2 text", "page 3 text"));
            string path = TestPdf.TempPath(".txt");
            Assert.True(document.PdfToText("2-3", path));
            Assert.Equal("page 2 text\npage 3 text\n", File.ReadAllText(path));
            document.Release();
        }

        [Fact]
        public void ExtractImageWritesTheImagesPlacedOnThePages()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("page 1 text", "page 2 text"));
            CPDFWatermark watermark = document.InitWatermark(C_Watermark_Type.WATERMARK_TYPE_IMG);
            byte[] bgra = { 0, 0, 255, 255, 0, 255, 0, 255, 255, 0, 0, 255, 0, 0, 0, 128 };
            watermark.SetImage(bgra, 2, 2);
            watermark.SetPages("1");
            Assert.True(watermark.CreateWatermark());

            string dir = NewFolder();
            Assert.True(document.ExtractImage("", dir));
            string[] files = Directory.GetFiles(dir);
            Assert.Single(files);
            Assert.Equal("page_2_1.png", Path.GetFileName(files[0]));
            using (var image = new Bitmap(files[0]))
            {
                Assert.Equal(Color.FromArgb(255, 255, 0, 0), image.GetPixel(0, 0));
                Assert.Equal(Color.FromArgb(128, 0, 0, 0), image.GetPixel(1, 1));
            }
            document.Release();
        }

        [Fact]
        public void ExtractImageWritesOneBitAndIndexedImages()
        {
            Licensed.Grant();
            string path = TestPdf.Write("page");
            string pdf = File.ReadAllText(path).Replace("/F1 3 0 R >>", "/F1 3 0 R >> /XObject << /A 6 0 R /B 7 0 R >>");
            File.WriteAllText(path, pdf.Insert(pdf.IndexOf("\nxref") + 1,
                "6 0 obj << /Subtype /Image /Width 8 /Height 1 /ColorSpace /DeviceGray /BitsPerComponent 1 /Filter /ASCIIHexDecode /Length 3 >>\nstream\nA5>\nendstream\nendobj\n" +
                "7 0 obj << /Subtype /Image /Width 2 /Height 1 /ColorSpace [/Indexed /DeviceRGB 1 <FF000000FF00>] /BitsPerComponent 2 /Filter /ASCIIHexDecode /Length 3 >>\nstream\n10>\nendstream\nendobj\n"));
            CPDFDocument document = CPDFDocument.InitWithFilePath(path);
            string dir = NewFolder();
            Assert.True(document.ExtractImage("", dir));
            Assert.Equal(new[] { "page_1_1.png", "page_1_2.png" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n));
            using (var bits = new Bitmap(Path.Combine(dir, "page_1_1.png")))
                Assert.Equal(new[] { Color.White.ToArgb(), Color.Black.ToArgb() }, new[] { bits.GetPixel(0, 0).ToArgb(), bits.GetPixel(1, 0).ToArgb() });
            using (var indexed = new Bitmap(Path.Combine(dir, "page_1_2.png")))
                Assert.Equal(new[] { Color.Red.ToArgb(), Color.Lime.ToArgb() }, new[] { indexed.GetPixel(0, 0).ToArgb(), indexed.GetPixel(1, 0).ToArgb() });
            document.Release();
        }

        [Fact]
        public void EmptyPageRangeConvertsNothing()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("page 1 text"));
            string dir = NewFolder();
            Assert.False(document.PdfToImage("", dir));
            Assert.False(document.PdfToText("", Path.Combine(dir, "out.txt")));
            Assert.Empty(Directory.GetFiles(dir));
            document.Release();
        }
    }
}
