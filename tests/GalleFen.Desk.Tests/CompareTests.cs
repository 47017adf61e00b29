using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using GalleFen.Compare;
using GalleFen.PDFDocument;
using Xunit;

namespace GalleFen.Desk.Tests
{
    public class CompareTests
    {
        [Fact]
        public void CompareContent()
        {
            Licensed.Grant();
            CPDFDocument oldDocument = CPDFDocument.InitWithFilePath(TestPdf.Write("one two three four five"));
            CPDFDocument newDocument = CPDFDocument.InitWithFilePath(TestPdf.Write("one TWO three five six"));
            var compare = new CPDFCompareContent(oldDocument, newDocument);
            compare.SetReplaceColor(new byte[] { 0, 200, 0 });
            compare.SetDeleteTransparency(100);
            CPDFCompareResults results = compare.Compare(0, 0, CPDFCompareType.CPDFCompareTypeAll, true);

            Assert.Equal(new[] { 1, 1, 1 }, new[] { results.ReplaceCount, results.DeleteCount, results.InsertCount });
            Assert.Empty(results.ImageResults);
            Assert.Equal(new[] { CPDFCompareResultType.CPDFCompareResultTypeReplace, CPDFCompareResultType.CPDFCompareResultTypeDelete,
                CPDFCompareResultType.CPDFCompareResultTypeInsert }, results.TextResults.Select(r => r.Type).ToArray());
            CPDFCompareResult replaced = results.TextResults[0], deleted = results.TextResults[1], inserted = results.TextResults[2];
            // "two" and "TWO" stand fifth to seventh character from the left margin, on the line at 72 pt from the top
            Assert.InRange(replaced.OldRect.Left, 90, 110);
            Assert.InRange(replaced.OldRect.Bottom, 70, 76);
            Assert.Equal(replaced.OldRect, replaced.NewRect);
            Assert.True(deleted.OldRect.Left > replaced.OldRect.Right);
            Assert.Equal(0, deleted.NewRect.Width);
            Assert.True(inserted.NewRect.Left > replaced.NewRect.Right);
            Assert.Equal(0, inserted.OldRect.Width);

            string path = TestPdf.TempPath(".pdf");
            Assert.True(compare.SaveAsComparisonDocument(path));
            compare.Release();
            CPDFDocument comparison = CPDFDocument.InitWithFilePath(path);
            Assert.Equal(1, comparison.PageCount);
            Assert.Equal(new System.Windows.Size(1224, 792), comparison.GetPageSize(0));
            string text = comparison.PageAtIndex(0).GetString();
            Assert.Contains("one two three four five", text);
            Assert.Contains("one TWO three five six", text);
        }

        private static CPDFDocument ImagePage(Color color)
        {
            string png = TestPdf.TempPath(".png");
            using (var bitmap = new Bitmap(2, 2))
            {
                bitmap.SetPixel(0, 0, color);
                bitmap.Save(png, ImageFormat.Png);
            }
            CPDFDocument document = CPDFDocument.CreateDocument();
            Assert.True(document.InsertPage(0, 200, 100, png));
            return document;
        }

        [Fact]
        public void CompareImagePlacements()
        {
            Licensed.Grant();
            CPDFCompareResults results = new CPDFCompareContent(ImagePage(Color.Red), ImagePage(Color.Blue))
                .Compare(0, 0, CPDFCompareType.CPDFCompareTypeImage, false);
            CPDFCompareResult replaced = results.ImageResults.Single();
            Assert.Equal(CPDFCompareResultType.CPDFCompareResultTypeReplace, replaced.Type);
            Assert.Equal(new System.Windows.Rect(0, 0, 200, 100), replaced.OldRect);
            Assert.Equal(replaced.OldRect, replaced.NewRect);
            Assert.Empty(new CPDFCompareContent(ImagePage(Color.Red), ImagePage(Color.Red))
                .Compare(0, 0, CPDFCompareType.CPDFCompareTypeImage, false).ImageResults);
        }

        [Fact]
        public void ComparingAPageThatDoesNotExistFindsNothing()
        {
            Licensed.Grant();
            CPDFDocument oldDocument = CPDFDocument.InitWithFilePath(TestPdf.Write("one"));
            CPDFDocument newDocument = CPDFDocument.InitWithFilePath(TestPdf.Write("two"));
            CPDFCompareResults results = new CPDFCompareContent(oldDocument, newDocument).Compare(3, 0, CPDFCompareType.CPDFCompareTypeText, false);
            Assert.Empty(results.TextResults);
            Assert.Equal(0, results.ReplaceCount + results.DeleteCount + results.InsertCount);
        }

        [Fact]
        public void CompareOverlay()
        {
            Licensed.Grant();
            CPDFDocument oldDocument = CPDFDocument.InitWithFilePath(TestPdf.Write("old page", "old second"));
            CPDFDocument newDocument = CPDFDocument.InitWithFilePath(TestPdf.Write("skipped", "new page", "new third"));
            var overlay = new CPDFCompareOverlay(oldDocument, "1", newDocument, "2-3");
            Assert.True(overlay.SetOldDocumentStrokeColor(new byte[] { 255, 0, 0 }));
            Assert.True(overlay.SetNewDocumentFillAlpha(0.5f));
            Assert.True(overlay.SetBlendMode(CPDFBlendMode.CPDFBlendModeMultiply));
            overlay.Compare();

            CPDFDocument result = overlay.ComparisonDocument();
            Assert.Equal(2, result.PageCount);
            string first = result.PageAtIndex(0).GetString();
            Assert.Contains("old page", first);
            Assert.Contains("new page", first);
            Assert.Equal("new third", result.PageAtIndex(1).GetString().Trim());
            string path = TestPdf.TempPath(".pdf");
            Assert.True(result.WriteToFilePath(path));
            overlay.Release();
            Assert.Equal(2, CPDFDocument.InitWithFilePath(path).PageCount);
        }
    }
}
