using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using GalleFen.PDFDocument;
using GalleFen.PDFPage;
using GalleFen.PDFPage.Edit;
using Xunit;
using Point = System.Windows.Point;
using Rect = System.Windows.Rect;

namespace GalleFen.Desk.Tests
{
    public class EditTests
    {
        private static CPDFEditPage BeginEdit(CPDFDocument document, CPDFEditType type)
        {
            CPDFEditPage editPage = document.PageAtIndex(0).GetEditPage();
            editPage.BeginEdit(type);
            return editPage;
        }

        // Ends the edit, saves, reopens and begins editing the page again.
        private static CPDFEditPage SaveAndReopen(CPDFDocument document, CPDFEditPage editPage, CPDFEditType type, out CPDFDocument reopened)
        {
            editPage.EndEdit();
            string path = TestPdf.TempPath(".pdf");
            Assert.True(document.WriteToFilePath(path));
            document.Release();
            reopened = CPDFDocument.InitWithFilePath(path);
            return BeginEdit(reopened, type);
        }

        private static string WritePng(Color left, Color right)
        {
            string path = TestPdf.TempPath(".png");
            using (var bitmap = new Bitmap(4, 2))
            {
                for (int x = 0; x < 4; x++)
                    for (int y = 0; y < 2; y++)
                        bitmap.SetPixel(x, y, x < 2 ? left : right);
                bitmap.Save(path, ImageFormat.Png);
            }
            return path;
        }

        private static void AssertRect(Rect expected, Rect actual)
        {
            Assert.Equal(expected.X, actual.X, 1);
            Assert.Equal(expected.Y, actual.Y, 1);
            Assert.Equal(expected.Width, actual.Width, 1);
            Assert.Equal(expected.Height, actual.Height, 1);
        }

        [Fact]
        public void EditPageListsTextBlocksUndoesRedoesAndWritesThePage()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("Hello world"));
            CPDFEditPage editPage = BeginEdit(document, CPDFEditType.EditTextAndImage);
            Assert.Contains("Helvetica", editPage.GetFontList());
            List<CPDFEditArea> areas = editPage.GetEditAreaList();
            var text = Assert.IsType<CPDFEditTextArea>(Assert.Single(areas));
            Assert.Equal("Hello world", text.GetAllChars());
            AssertRect(new Rect(72, 62.4, 66, 12), text.GetFrame());

            text.SelectAllChars();
            text.InsertText(" again");
            Assert.Equal("Hello world again", text.GetAllChars());
            Assert.True(editPage.CanUndo());
            editPage.Undo();
            Assert.Equal("Hello world", text.GetAllChars());
            editPage.Redo();
            Assert.Equal("Hello world again", text.GetAllChars());

            editPage = SaveAndReopen(document, editPage, CPDFEditType.EditText, out CPDFDocument reopened);
            Assert.Equal("Hello world again", reopened.PageAtIndex(0).GetString().Trim());
            Assert.Equal("Hello world again", ((CPDFEditTextArea)Assert.Single(editPage.GetEditAreaList())).GetAllChars());
            reopened.Release();
        }

        [Fact]
        public void NoAreasBeforeBeginEditOrWithoutTheLicence()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("Hello"));
            CPDFEditPage editPage = document.PageAtIndex(0).GetEditPage();
            Assert.Empty(editPage.GetEditAreaList());
            Licensed.Grant(false);
            editPage.BeginEdit(CPDFEditType.EditText);
            Licensed.Grant();
            Assert.Empty(editPage.GetEditAreaList());
            document.Release();
        }

        [Fact]
        public void TextAreaCaretSelectionInsertAndDelete()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("one"));
            CPDFEditPage editPage = BeginEdit(document, CPDFEditType.EditText);
            CPDFEditTextArea area = editPage.CreateNewTextArea(new Rect(100, 200, 200, 50), "Helvetica", 10, new byte[] { 0, 0, 0 });
            Assert.True(area.InsertText("alpha beta\ngamma"));
            Assert.Equal("alpha beta\ngamma", area.GetAllChars());

            Assert.True(area.GetUpCharPlace());          // caret after "gamma" -> line 1, column 5
            Assert.True(area.GetLineEndCharPlace());
            Assert.True(area.GetPreWordCharPlace());     // before "beta"
            Assert.True(area.BackSpaceChar());           // removes the space
            Assert.Equal("alphabeta\ngamma", area.GetAllChars());
            Assert.True(area.GetLineBeginCharPlace());
            Assert.True(area.DeleteChar());
            Assert.Equal("lphabeta\ngamma", area.GetAllChars());

            // glyphs are half the font size wide: x 100..140 covers "lphabeta"[0..8)
            area.GetSelectChars(new Point(101, 205), new Point(120, 205));
            Assert.Equal("lpha", area.SelectText);
            Rect line = Assert.Single(area.SelectLineRects);
            Assert.Equal(20, line.Width, 1);
            Assert.True(area.DeleteChars());
            Assert.Equal("beta\ngamma", area.GetAllChars());
            AssertRect(new Rect(100, 212, 25, 10), area.GetRectForWordAtPos(new Point(130, 220)));
            Assert.Equal("gamma", area.SelectText);
            document.Release();
        }

        [Fact]
        public void TextAreaFontStyleAlignmentAndFrameSurviveSave()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("one"));
            CPDFEditPage editPage = BeginEdit(document, CPDFEditType.EditText);
            CPDFEditTextArea area = editPage.CreateNewTextArea(new Rect(100, 300, 300, 40), "Helvetica", 12, new byte[] { 255, 0, 0 }, 255, false, false, TextAlignType.AlignLeft);
            area.InsertText("Styled");
            area.SelectAllChars();
            Assert.True(area.SetCharsFontName("Times-Roman"));
            Assert.True(area.SetCharsFontSize(20, true));
            Assert.True(area.SetCharsFontColor(0, 0, 255));
            Assert.True(area.SetCharsFontTransparency(128));
            Assert.True(area.SetCharsFontBold(true));
            Assert.True(area.SetCharsFontItalic(true));
            Assert.True(area.IsCharsFontBold() && area.IsCharsFontItalic());
            Assert.True(area.SetTextAreaAlign(TextAlignType.AlignRight));
            Assert.Equal(TextAlignType.AlignRight, area.GetTextSectionAlign());
            Assert.True(area.SetFrame(new Rect(50, 400, 300, 40)));
            AssertRect(new Rect(50, 400, 300, 40), area.GetFrame());

            editPage = SaveAndReopen(document, editPage, CPDFEditType.EditText, out CPDFDocument reopened);
            var styled = (CPDFEditTextArea)editPage.GetEditAreaList()[1];
            Assert.Equal("Styled", styled.GetAllChars());
            AssertRect(new Rect(290, 400, 60, 20), styled.GetFrame());   // right-aligned in the frame
            styled.SelectAllChars();
            float size = 0; byte[] color = null; byte alpha = 0; bool bold = false, italic = false;
            Assert.True(styled.GetTextStyle(ref size, ref color, ref alpha, ref bold, ref italic));
            Assert.Equal(20, size);
            Assert.Equal(new byte[] { 0, 0, 255 }, color);
            Assert.Equal(128, alpha);
            Assert.True(bold && italic);
            Assert.Equal("Times-Roman", styled.GetCharsFontName());
            reopened.Release();
        }

        [Fact]
        public void CopyPasteAndRemoveAreas()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("copied", "other"));
            CPDFEditPage editPage = BeginEdit(document, CPDFEditType.EditText);
            CPDFEditArea source = editPage.GetEditAreaList()[0];
            Assert.True(editPage.CopyEditArea(source));
            Assert.True(editPage.CanPasteEditArea());
            // editing begun on another page keeps the copies
            document.PageAtIndex(1).GetEditPage().BeginEdit(CPDFEditType.EditImage);
            Assert.True(editPage.CanPasteEditArea());
            CPDFCopyEditArea copy = Assert.Single(editPage.GetCopyEditAreaList());
            Assert.Equal("copied", copy.GetCopyTextAreaContent());
            var pasted = (CPDFEditTextArea)copy.PasteEditArea(editPage, new Import.CPoint(300, 500));
            Assert.Equal("copied", pasted.GetAllChars());
            AssertRect(new Rect(300, 500, 36, 12), pasted.GetFrame());
            Assert.Equal(2, editPage.GetEditAreaList().Count);
            Assert.True(editPage.RemoveEditArea(0));
            editPage.CreateNewTextArea(new Rect(100, 200, 200, 50), "Helvetica", 10, new byte[] { 0, 0, 0 });
            Assert.Equal(new[] { "copied", "" }, editPage.GetEditAreaList().ConvertAll(area => ((CPDFEditTextArea)area).GetAllChars()));
            Assert.True(editPage.RemoveEditArea(1));

            editPage = SaveAndReopen(document, editPage, CPDFEditType.EditText, out CPDFDocument reopened);
            CPDFEditArea left = Assert.Single(editPage.GetEditAreaList());
            AssertRect(new Rect(300, 500, 36, 12), left.GetFrame());
            reopened.Release();
        }

        [Fact]
        public void TextAreaRefusesBackspaceCharsEmptyFontAndMissingArea()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("text"));
            CPDFEditPage editPage = BeginEdit(document, CPDFEditType.EditText);
            var area = (CPDFEditTextArea)editPage.GetEditAreaList()[0];
            Assert.False(area.InsertText("a\bb"));
            Assert.False(area.SetCharsFontName(""));
            Assert.False(editPage.RemoveEditArea(3));
            Assert.Equal("text", area.GetAllChars());
            document.Release();
        }

        [Fact]
        public void FindAndReplaceInEditMode()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("red fish blue Fish"));
            CPDFEditPage editPage = BeginEdit(document, CPDFEditType.EditText);
            CPDFEditTextArea area = editPage.CreateNewTextArea(new Rect(100, 300, 300, 40), "Helvetica", 10, new byte[] { 0, 0, 0 });
            area.InsertText("one two\nthree");

            editPage.FindText("two three", C_Search_Options.Search_Case_Insensitive);
            CPDFEditTextFindSelection across = Assert.Single(editPage.GetTextFindSelectionList());
            Assert.Equal(2, across.RectList.Count);               // one rectangle per line of the match
            Assert.Equal(1, across.GetTextAreaIndex());

            editPage.FindText("fish", C_Search_Options.Search_Case_Insensitive);
            Assert.Equal(2, editPage.GetTextFindSelectionList().Count);
            editPage.FindText("fish", C_Search_Options.Search_Case_Sensitive);
            CPDFEditTextFindSelection fish = Assert.Single(editPage.GetTextFindSelectionList());
            Assert.Same(editPage.GetEditAreaList()[0], editPage.ReplaceText(fish, "cod"));
            Assert.Equal("red cod blue Fish", ((CPDFEditTextArea)editPage.GetEditAreaList()[0]).GetAllChars());

            editPage.FindText("blue", C_Search_Options.Search_Match_Whole_Word);
            Assert.True(editPage.ReplacePageText("green"));
            editPage = SaveAndReopen(document, editPage, CPDFEditType.EditText, out CPDFDocument reopened);
            Assert.StartsWith("red cod green Fish", reopened.PageAtIndex(0).GetString());
            reopened.Release();
        }

        [Fact]
        public void FindWithoutMatchReplacesNothing()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("fishing"));
            CPDFEditPage editPage = BeginEdit(document, CPDFEditType.EditText);
            editPage.FindText("fish", C_Search_Options.Search_Match_Whole_Word);
            Assert.Empty(editPage.GetTextFindSelectionList());
            Assert.True(editPage.ReplacePageText("cod"));
            Assert.Equal("fishing", ((CPDFEditTextArea)editPage.GetEditAreaList()[0]).GetAllChars());
            document.Release();
        }

        [Fact]
        public void ImageAreaRotateMirrorClipTransparencyExtractAndReplace()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("images"));
            CPDFEditPage editPage = BeginEdit(document, CPDFEditType.EditImage);
            CPDFEditImageArea image = editPage.CreateNewImageArea(new Rect(100, 100, 200, 100), WritePng(Color.Red, Color.Blue), "");
            AssertRect(new Rect(100, 100, 200, 100), image.GetFrame());
            Assert.True(image.Rotate(90));
            Assert.Equal(90, image.GetRotation());
            AssertRect(new Rect(150, 50, 100, 200), image.GetClipRect());
            Assert.True(image.HorizontalMirror());
            Assert.True(image.CutWithRect(new Rect(150, 100, 100, 50)));
            AssertRect(new Rect(150, 100, 100, 50), image.GetClipRect());
            Assert.True(image.SetImageTransparency(128));
            Assert.Equal(128, image.GetImageTransparency());

            string extracted = TestPdf.TempPath(".bmp");
            Assert.True(image.ExtractImage(extracted));
            using (var bitmap = new Bitmap(extracted))
            {
                Assert.Equal(new Size(4, 2), bitmap.Size);
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(0, 0).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(3, 1).ToArgb());
            }
            byte[] green = { 0, 255, 0, 255, 0, 255, 0, 255, 0, 255, 0, 255 };   // 3 x 1 BGRA
            Assert.True(image.ReplaceImageArea(new Rect(10, 10, 30, 10), green, 3, 1));
            using (Bitmap bitmap = image.GetBitmapImage())
                Assert.Equal(Color.Lime.ToArgb(), bitmap.GetPixel(2, 0).ToArgb());

            editPage = SaveAndReopen(document, editPage, CPDFEditType.EditImage, out CPDFDocument reopened);
            var saved = (CPDFEditImageArea)Assert.Single(editPage.GetEditAreaList());
            AssertRect(new Rect(10, 10, 30, 10), saved.GetClipRect());
            Assert.Equal(128, saved.GetImageTransparency());
            reopened.Release();
        }

        [Fact]
        public void ImageAreaFromAFileThatIsNoImageIsNotMade()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("images"));
            CPDFEditPage editPage = BeginEdit(document, CPDFEditType.EditImage);
            string notImage = TestPdf.TempPath(".png");
            File.WriteAllText(notImage, "not an image");
            Assert.Null(editPage.CreateNewImageArea(new Rect(0, 0, 10, 10), notImage, ""));
            Assert.Empty(editPage.GetEditAreaList());
            document.Release();
        }

        [Fact]
        public void ImageSelectionGivesRectsAndBitmaps()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("images"));
            CPDFEditPage editPage = BeginEdit(document, CPDFEditType.EditImage);
            editPage.CreateNewImageArea(new Rect(300, 400, 80, 40), WritePng(Color.Blue, Color.Blue), "");
            editPage.EndEdit();

            CPDFImgSelection selection = document.PageAtIndex(0).GetImgSelection();
            AssertRect(new Rect(300, 400, 80, 40), Assert.Single(selection.GetImageRects()));
            using (Bitmap bitmap = selection.GetImgBitmap(0))
                Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(1, 1).ToArgb());
            Assert.Null(selection.GetImgBitmap(1));
            document.Release();
        }
    }
}
