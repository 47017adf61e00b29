using System;
using GalleFen.Import;
using GalleFen.PDFDocument;
using Xunit;

namespace GalleFen.Desk.Tests
{
    public class HeaderFooterTests
    {
        // header left, centre, right, footer left, centre, right
        private static C_CTTextData[] Texts(params string[] texts)
        {
            var data = new C_CTTextData[6];
            for (int i = 0; i < 6; i++)
                data[i] = new C_CTTextData { text = i < texts.Length ? texts[i] : "", fontName = "Helvetica", fontSize = 10, fontColorR = 0, fontColorG = 0, fontColorB = 1 };
            return data;
        }

        [Fact]
        public void HeaderFooterShowsPageNumbersAndDateAndIsUpdatedAndCleared()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("page 1 text", "page 2 text", "page 3 text"));
            document.AddHeaderFooter(Texts("", "Report <<yyyy>>", "", "", "", "Page <<1>> of <<n>>"), new float[] { 20, 30, 20, 30 }, "0-1", 1);
            Assert.Contains("Page 1 of 3", PageMarks.Text(document, 0));
            Assert.Contains("Report " + DateTime.Now.Year, PageMarks.Text(document, 0));
            Assert.Contains("Page 2 of 3", PageMarks.Text(document, 1));
            Assert.DoesNotContain("Page", PageMarks.Text(document, 2));

            document = PageMarks.SavedAndReopened(document);
            CPDFHeaderFooter headerFooter = document.GetHeaderFooter();
            Assert.Equal("Page <<1>> of <<n>>", headerFooter.GetText(5));
            Assert.Equal("Helvetica", headerFooter.GetFontName(5));
            Assert.Equal(10, headerFooter.GetFontSize(5));
            Assert.Equal(new byte[] { 0, 0, 255 }, headerFooter.GetTextColor(5));
            Assert.Equal(new float[] { 20, 30, 20, 30 }, headerFooter.GetMargin());
            Assert.Equal(1, headerFooter.GetPageOffset());
            Assert.Equal("0-1", headerFooter.GetPages());

            Assert.True(headerFooter.SetText(0, "Draft"));
            Assert.True(headerFooter.SetFontSize(0, 14));
            Assert.True(headerFooter.SetTextColor(0, new byte[] { 255, 0, 0 }));
            Assert.True(headerFooter.SetMargin(new float[] { 40, 40, 40, 40 }));
            Assert.True(headerFooter.SetPageOffset(10));
            Assert.True(headerFooter.SetPages("2"));
            Assert.True(headerFooter.Update());
            Assert.Contains("Page 12 of 3", PageMarks.Text(document, 2));
            Assert.Contains("Draft", PageMarks.Text(document, 2));
            Assert.DoesNotContain("Page", PageMarks.Text(document, 0));
            Assert.Equal(14, document.GetHeaderFooter().GetFontSize(0));

            Assert.True(headerFooter.Clear());
            Assert.DoesNotContain("Draft", PageMarks.Text(document, 2));
            headerFooter.Release();
            Assert.Equal("", document.GetHeaderFooter().GetText(5));

            document.AddHeaderFooter(Texts("Top"), new float[4], "", 1);
            document.DeleteHeaderFooter();
            Assert.Equal("page 1 text", PageMarks.Text(document, 0));
            document.Release();
        }

        [Fact]
        public void BatesNumbersRunOnAcrossPages()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("page 1 text", "page 2 text", "page 3 text"));
            document.AddBates(Texts("", "", "", "", "", "<<#6#100#ABC-#-X>>"), new float[] { 10, 10, 10, 10 }, "1-2");
            Assert.DoesNotContain("ABC", PageMarks.Text(document, 0));
            Assert.Contains("ABC-000100-X", PageMarks.Text(document, 1));
            Assert.Contains("ABC-000101-X", PageMarks.Text(document, 2));

            CPDFBates bates = document.GetBates();
            Assert.Equal("<<#6#100#ABC-#-X>>", bates.GetText(5));
            Assert.Equal("1-2", bates.GetPages());
            Assert.True(bates.SetText(3, "<<#3#7#>>"));
            Assert.True(bates.SetPages("0-2"));
            Assert.True(bates.Update());
            Assert.Contains("007", PageMarks.Text(document, 0));
            Assert.Contains("ABC-000102-X", PageMarks.Text(document, 2));
            Assert.True(bates.Clear());
            Assert.DoesNotContain("ABC", PageMarks.Text(document, 2));
            bates.Release();

            document.AddBates(Texts("<<#2#1#>>"), new float[4], "");
            Assert.Contains("03", PageMarks.Text(document, 2));
            document.DeleteBates();
            Assert.Equal("page 3 text", PageMarks.Text(document, 2));
            document.Release();
        }

        [Fact]
        public void TextIsDrawnInTheNamedStandardFont()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("page 1 text"));
            C_CTTextData[] data = Texts("Top");
            data[0].fontName = "Times-Roman";
            document.AddHeaderFooter(data, new float[4], "", 1);
            Assert.Contains("/BaseFont /Times-Roman", PageMarks.SavedText(document));
            document.Release();
        }

        [Fact]
        public void ReleasedHeaderFooterOrWrongMarginIsRefused()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("page 1 text"));
            CPDFHeaderFooter headerFooter = document.GetHeaderFooter();
            Assert.False(headerFooter.SetMargin(new float[] { 1, 2 }));
            headerFooter.Release();
            Assert.False(headerFooter.SetText(0, "late"));
            Assert.Equal("", headerFooter.GetText(0));
            Assert.False(headerFooter.Update());
            document.Release();
        }
    }
}
