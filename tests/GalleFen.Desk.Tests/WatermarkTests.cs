using System.IO;
using GalleFen.PDFDocument;
using GalleFen.PDFWatermark;
using Xunit;

namespace GalleFen.Desk.Tests
{
    /// <summary>
    /// What the watermark, header/footer, background and convert tests read back through the SDK.
    /// </summary>
    internal static class PageMarks
    {
        // the page's text as read now (cached pages are let go first)
        public static string Text(CPDFDocument document, int pageIndex)
        {
            document.ReleasePages();
            return document.PageAtIndex(pageIndex).GetString();
        }

        public static int ExtractedImages(CPDFDocument document, string range)
        {
            string dir = Directory.CreateDirectory(TestPdf.TempPath("")).FullName;
            Assert.True(document.ExtractImage(range, dir));
            return Directory.GetFiles(dir).Length;
        }

        // the text of the document's file as saved now
        public static string SavedText(CPDFDocument document)
        {
            string path = TestPdf.TempPath(".pdf");
            Assert.True(document.WriteToFilePath(path));
            return File.ReadAllText(path);
        }

        public static CPDFDocument SavedAndReopened(CPDFDocument document)
        {
            string path = TestPdf.TempPath(".pdf");
            Assert.True(document.WriteToFilePath(path));
            document.Release();
            return CPDFDocument.InitWithFilePath(path);
        }
    }

    public class WatermarkTests
    {
        [Fact]
        public void TextWatermarkIsCreatedUpdatedAndCleared()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("page 1 text", "page 2 text"));
            CPDFWatermark watermark = document.InitWatermark(C_Watermark_Type.WATERMARK_TYPE_TEXT);
            Assert.IsType<CPDFTextWatermark>(watermark);
            Assert.True(watermark.SetText("CONFIDENTIAL"));
            Assert.True(watermark.SetFontName("Helvetica"));
            Assert.True(watermark.SetFontSize(36));
            Assert.True(watermark.SetTextRGBColor(new byte[] { 255, 0, 0 }));
            Assert.True(watermark.SetOpacity(128));
            Assert.True(watermark.SetRotation(45));
            Assert.True(watermark.SetScale(1.5f));
            Assert.True(watermark.SetVertalign(C_Watermark_Vertalign.WATERMARK_VERTALIGN_TOP));
            Assert.True(watermark.SetHorizalign(C_Watermark_Horizalign.WATERMARK_HORIZALIGN_LEFT));
            Assert.True(watermark.SetVertOffset(100));
            Assert.True(watermark.SetHorizOffset(50));
            Assert.True(watermark.SetPages("1"));
            Assert.True(watermark.SetFront(false));
            Assert.True(watermark.CreateWatermark());
            Assert.Contains("CONFIDENTIAL", PageMarks.Text(document, 1));
            Assert.DoesNotContain("CONFIDENTIAL", PageMarks.Text(document, 0));

            Assert.True(watermark.SetText("DRAFT"));
            Assert.True(watermark.UpdateWatermark());
            Assert.Contains("DRAFT", PageMarks.Text(document, 1));
            Assert.DoesNotContain("CONFIDENTIAL", PageMarks.Text(document, 1));
            Assert.Contains("page 2 text", PageMarks.Text(document, 1));

            Assert.True(watermark.ClearWatermark());
            Assert.DoesNotContain("DRAFT", PageMarks.Text(document, 1));
            watermark.Release();
            document.Release();
        }

        [Fact]
        public void TiledImageWatermarkSurvivesSaveAndIsDeleted()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("page 1 text", "page 2 text"));
            CPDFWatermark watermark = document.InitWatermark(C_Watermark_Type.WATERMARK_TYPE_IMG);
            Assert.IsType<CPDFImageWatermark>(watermark);
            byte[] bgra = { 0, 0, 255, 255, 0, 255, 0, 255, 255, 0, 0, 255, 0, 0, 0, 128 };
            Assert.True(watermark.SetImage(bgra, 2, 2));
            Assert.True(watermark.SetScale(20));
            Assert.True(watermark.SetFullScreen(true));
            Assert.True(watermark.SetHorizontalSpacing(30));
            Assert.True(watermark.SetVerticalSpacing(30));
            Assert.True(watermark.SetPages("0"));
            Assert.True(watermark.CreateWatermark());
            watermark.Release();

            document = PageMarks.SavedAndReopened(document);
            Assert.Equal(1, PageMarks.ExtractedImages(document, "1"));
            Assert.Equal(0, PageMarks.ExtractedImages(document, "2"));

            document.DeleteWatermarks();
            Assert.Equal(0, PageMarks.ExtractedImages(document, "1"));
            Assert.Contains("page 1 text", PageMarks.Text(document, 0));
            document.Release();
        }

        [Fact]
        public void WatermarksBegunTogetherAreClearedApart()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("page 1 text"));
            CPDFWatermark first = document.InitWatermark(C_Watermark_Type.WATERMARK_TYPE_TEXT);
            CPDFWatermark second = document.InitWatermark(C_Watermark_Type.WATERMARK_TYPE_TEXT);
            Assert.True(first.SetText("FIRST") && second.SetText("SECOND"));
            Assert.True(first.CreateWatermark() && second.CreateWatermark());
            Assert.True(first.ClearWatermark());
            Assert.DoesNotContain("FIRST", PageMarks.Text(document, 0));
            Assert.Contains("SECOND", PageMarks.Text(document, 0));
            document.Release();
        }

        [Fact]
        public void TextIsDrawnInTheNamedStandardFont()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("page 1 text"));
            CPDFWatermark watermark = document.InitWatermark(C_Watermark_Type.WATERMARK_TYPE_TEXT);
            Assert.True(watermark.SetText("DRAFT") && watermark.SetFontName("Courier"));
            Assert.True(watermark.CreateWatermark());
            Assert.Contains("/BaseFont /Courier", PageMarks.SavedText(document));
            document.Release();
        }

        [Fact]
        public void ImageFileThatCannotBeReadIsRefused()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("page 1 text"));
            CPDFWatermark watermark = document.InitWatermark(C_Watermark_Type.WATERMARK_TYPE_IMG);
            Assert.False(watermark.SetImage(TestPdf.TempPath(".png"), "", 0, 0));
            Assert.False(watermark.CreateWatermark());
            document.Release();
        }

        [Fact]
        public void ReleasedWatermarkDoesNothing()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("page 1 text"));
            CPDFWatermark watermark = document.InitWatermark(C_Watermark_Type.WATERMARK_TYPE_TEXT);
            watermark.Release();
            Assert.False(watermark.IsValid());
            Assert.False(watermark.SetText("late"));
            Assert.False(watermark.CreateWatermark());
            document.Release();
        }
    }
}
