using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using GalleFen.PDFDocument;
using GalleFen.PDFPage;
using Xunit;
using Rect = System.Windows.Rect;
using Size = System.Windows.Size;

namespace GalleFen.Desk.Tests
{
    public class OrganizeTests
    {
        private static double[] Widths(CPDFDocument document)
        {
            return Enumerable.Range(0, document.PageCount).Select(i => document.GetPageSize(i).Width).ToArray();
        }

        private static CPDFDocument SavedAndReopened(CPDFDocument document)
        {
            string path = TestPdf.TempPath(".pdf");
            Assert.True(document.WriteToFilePath(path));
            document.Release();
            return CPDFDocument.InitWithFilePath(path);
        }

        [Fact]
        public void InsertRemoveMoveExchangeAndRotatePages()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.CreateDocument();
            Assert.True(document.InsertPage(0, 300, 500, ""));
            Assert.True(document.InsertPage(0, 100, 500, ""));
            Assert.True(document.InsertPage(1, 200, 500, ""));
            Assert.True(document.InsertPage(3, 400, 500, ""));
            Assert.Equal(new double[] { 100, 200, 300, 400 }, Widths(document));

            Assert.True(document.RemovePages(new[] { 3 }));
            Assert.True(document.MovePage(0, 2));
            Assert.Equal(new double[] { 200, 300, 100 }, Widths(document));
            Assert.True(document.ExchangePage(0, 2));
            Assert.Equal(new double[] { 100, 300, 200 }, Widths(document));

            Assert.True(document.RotatePage(1, 1));
            Assert.True(document.RotatePage(1, 1));
            Assert.True(document.RotatePage(1, -1));
            Assert.Equal(1, document.PageAtIndex(1).Rotation);
            Assert.Equal(new Size(500, 300), document.GetPageSize(1));

            CPDFDocument reopened = SavedAndReopened(document);
            Assert.Equal(new double[] { 100, 500, 200 }, Widths(reopened));
            Assert.Equal(1, reopened.PageAtIndex(1).Rotation);
            reopened.Release();
        }

        [Fact]
        public void InsertPagesWithImages()
        {
            Licensed.Grant();
            string png = TestPdf.TempPath(".png"), jpg = TestPdf.TempPath(".jpg");
            using (var bitmap = new Bitmap(4, 3, PixelFormat.Format32bppArgb))
            {
                bitmap.SetPixel(1, 1, Color.FromArgb(128, 255, 0, 0));
                bitmap.Save(png, ImageFormat.Png);
                bitmap.Save(jpg, ImageFormat.Jpeg);
            }
            byte[] pixels = Enumerable.Repeat((byte)0x80, 40 * 30 * 4).ToArray();

            CPDFDocument document = CPDFDocument.CreateDocument();
            Assert.True(document.InsertPage(0, 200, 150, png));
            Assert.True(document.InsertPage(1, 200, 150, jpg));
            Assert.True(document.InsertPage(2, 40, 30, pixels));
            Assert.Equal(3, document.PageCount);
            string path = TestPdf.TempPath(".pdf");
            Assert.True(document.WriteToFilePath(path));
            document.Release();

            string saved = File.ReadAllText(path);
            Assert.Contains("/DCTDecode", saved);
            Assert.Contains("/SMask", saved);
            CPDFDocument reopened = CPDFDocument.InitWithFilePath(path);
            Assert.Equal(new Size(200, 150), reopened.GetPageSize(1));
            reopened.Release();
        }

        [Fact]
        public void ImportPagesFromAnotherDocument()
        {
            Licensed.Grant();
            CPDFDocument source = CPDFDocument.CreateDocument();
            for (int i = 0; i < 3; i++)
                Assert.True(source.InsertPage(i, 100 * (i + 1), 500, ""));
            source = SavedAndReopened(source);

            CPDFDocument document = CPDFDocument.CreateDocument();
            Assert.True(document.InsertPage(0, 50, 50, ""));
            Assert.True(document.ImportPages(source, "2-3"));
            Assert.True(document.ImportPagesAtIndex(source, "1", 1));
            source.Release();
            Assert.Equal(4, document.PageCount);

            CPDFDocument reopened = SavedAndReopened(document);
            Assert.Equal(new double[] { 50, 100, 200, 300 }, Widths(reopened));
            reopened.Release();
        }

        [Fact]
        public void PageRangesFollowTheDocumentedSyntax()
        {
            Licensed.Grant();
            CPDFDocument source = CPDFDocument.InitWithFilePath(TestPdf.Write("p1", "p2", "p3"));
            CPDFDocument document = CPDFDocument.CreateDocument();
            Assert.True(document.ImportPages(source, "2R"));
            Assert.True(document.ImportPages(source, "-1-"));
            Assert.False(document.ImportPages(source, "-1,5"));
            Assert.False(document.ImportPages(source, "~1"));
            Assert.Equal(new[] { "p2", "p3", "p2", "p3" }, Enumerable.Range(0, document.PageCount).Select(i => document.PageAtIndex(i).GetString()));
            source.Release();
            document.Release();
        }

        [Fact]
        public void CropPageAndPageBoxes()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("page 1 text"));
            CPDFPage page = document.PageAtIndex(0);
            Assert.Equal(new Rect(0, 0, 612, 792), page.GetCropBounds());
            page.CropPage(CPDFDisplayBox.CropBox, new Rect(72, 72, 300, 400));
            Assert.Equal(new Rect(72, 72, 300, 400), page.GetCropBounds());
            Assert.Equal(new Rect(72, 72, 300, 400), page.GetBoundsForBox(CPDFDisplayBox.CropBox));
            Assert.Equal(new Rect(0, 0, 612, 792), page.GetBoundsForBox(CPDFDisplayBox.MediaBox));
            Assert.Equal(new Rect(72, 72, 300, 400), page.GetBoundsForBox(CPDFDisplayBox.TrimBox));
            Assert.Equal(new Size(300, 400), page.PageSize);
            Assert.Equal(0, page.Rotation);

            CPDFDocument reopened = SavedAndReopened(document);
            Assert.Equal(new Size(300, 400), reopened.GetPageSize(0));
            Assert.Equal(new Rect(72, 72, 300, 400), reopened.PageAtIndex(0).GetCropBounds());
            reopened.Release();
        }

        [Fact]
        public void PageIndexOutOfRangeIsRefused()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("page 1 text", "page 2 text"));
            Assert.False(document.InsertPage(3, 100, 100, ""));
            Assert.False(document.RotatePage(2, 1));
            Assert.Null(document.PageAtIndex(2));
            Assert.Null(document.PageAtIndex(-1));
            Assert.Equal(2, document.PageCount);
            document.Release();
        }
    }
}
