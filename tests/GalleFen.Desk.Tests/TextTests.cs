using System.Collections.Generic;
using System.Windows;
using GalleFen.Import;
using GalleFen.PDFDocument;
using GalleFen.PDFPage;
using Xunit;

namespace GalleFen.Desk.Tests
{
    public class TextTests
    {
        // TestPdf writes each line at 72,720 in PDF space with a 12-point font: 72 points below the top of the page.
        [Fact]
        public void TextIsExtractedSelectedAndLocated()
        {
            Licensed.Grant();
            CPDFPage page = CPDFDocument.InitWithFilePath(TestPdf.Write("Hello world")).PageAtIndex(0);
            Assert.Equal("Hello world", page.GetString());

            CPDFTextPage text = page.GetTextPage();
            Point tolerance = new Point(2, 2);
            Assert.Equal("world", text.GetSelectText(new Point(110, 68), new Point(135, 68), tolerance));
            List<Rect> rects = text.GetCharsRectAtPos(new Point(110, 68), new Point(135, 68), tolerance);
            Rect line = Assert.Single(rects);
            Assert.InRange(line.Left, 100, 112);
            Assert.InRange(line.Top, 55, 68);
            Assert.InRange(line.Bottom, 68, 80);

            int index = text.GetCharIndexAtPos(new Point(line.Left + 1, 68), tolerance);
            Assert.Equal(6, index);
            Assert.Equal(-1, text.GetCharIndexAtPos(new Point(300, 400), tolerance));

            Rect wordRect = new Rect();
            Assert.Equal("Hello", text.GetSelectionForWordAtPos(new Point(80, 68), tolerance, ref wordRect));
            Assert.InRange(wordRect.Left, 70, 74);
            Assert.True(wordRect.Right < line.Left);

            Rect one = page.GetTextContentRect(12, "Helvetica", "Hello");
            Rect two = page.GetTextContentRect(12, "Helvetica", "Hello\nHello world");
            Assert.True(one.Width > 0 && two.Width > one.Width);
            Assert.Equal(2 * one.Height, two.Height);
        }

        private static List<string> Search(CPDFDocument document, string keyword, C_Search_Options options, List<float> lefts = null)
        {
            var found = new List<string>();
            var searcher = new CPDFTextSearcher();
            for (int i = 0; i < document.PageCount; i++)
            {
                CPDFPage page = document.PageAtIndex(i);
                CPDFTextPage textPage = page.GetTextPage();
                Assert.True(searcher.FindStart(textPage, keyword, options, 0));
                CRect rect = new CRect();
                string content = "";
                int index = 0;
                while (searcher.FindNext(page, textPage, ref rect, ref content, ref index))
                {
                    Assert.True(rect.height() > 0 && rect.width() > 0);
                    found.Add(i + ":" + content + "@" + index);
                    lefts?.Add(rect.left);
                }
            }
            searcher.FindClose();
            return found;
        }

        [Fact]
        public void SearchFindsEachOccurrenceWithPageAndRect()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("Hello world, hello", "Othello says HELLO"));
            var lefts = new List<float>();
            Assert.Equal(new[] { "0:Hello@0", "0:hello@13", "1:hello@2", "1:HELLO@13" },
                Search(document, "hello", C_Search_Options.Search_Case_Insensitive, lefts));
            Assert.True(lefts[0] < lefts[1] && lefts[2] < lefts[3]);

            Assert.Equal(2, Search(document, "hello", C_Search_Options.Search_Case_Sensitive).Count);
            Assert.Equal(new[] { "0:Hello@0", "0:hello@13", "1:HELLO@13" },
                Search(document, "hello", C_Search_Options.Search_Match_Whole_Word));
            Assert.Empty(Search(document, "absent", C_Search_Options.Search_Case_Insensitive));
        }

        [Fact]
        public void SearchForAnEmptyWordDoesNotStart()
        {
            Licensed.Grant();
            CPDFPage page = CPDFDocument.InitWithFilePath(TestPdf.Write("Hello")).PageAtIndex(0);
            var searcher = new CPDFTextSearcher();
            Assert.False(searcher.FindStart(page.GetTextPage(), "", C_Search_Options.Search_Case_Insensitive, 0));
            searcher.FindClose();
        }
    }
}
