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
