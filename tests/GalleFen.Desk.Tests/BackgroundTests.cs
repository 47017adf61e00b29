using System.Drawing;
using GalleFen.Import;
using GalleFen.PDFDocument;
using Xunit;

namespace GalleFen.Desk.Tests
{
    public class BackgroundTests
    {
        [Fact]
        public void ColourBackgroundSettingsAreWrittenAndReadBack()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("page 1 text", "page 2 text"));
            CPDFBackground background = document.GetBackground();
            Assert.True(background.SetBackgroundType(C_Background_Type.BG_TYPE_COLOR));
            Assert.True(background.SetColor(new byte[] { 255, 255, 0 }));
            Assert.True(background.SetOpacity(128));
            Assert.True(background.SetScale(0.5f));
            Assert.True(background.SetRotation(30));
            Assert.True(background.SetHorizalign(C_Background_Horizalign.BG_HORIZALIGN_RIGHT));
            Assert.True(background.SetVertalign(C_Background_Vertalign.BG_VERTALIGN_BOTTOM));
            Assert.True(background.SetXOffset(12));
            Assert.True(background.SetYOffset(-8));
            Assert.True(background.SetAllowsView(true));
            Assert.True(background.SetAllowsPrint(false));
            Assert.True(background.SetPages("1"));
            Assert.True(background.Update());
            background.Release();

            document = PageMarks.SavedAndReopened(document);
            background = document.GetBackground();
            Assert.Equal(C_Background_Type.BG_TYPE_COLOR, background.GetBackgroundType());
            Assert.Equal(new byte[] { 255, 255, 0 }, background.GetColor());
            Assert.Equal(128, background.GetOpacity());
            Assert.Equal(0.5f, background.GetScale());
            Assert.Equal(30, background.GetRotation());
            Assert.Equal(C_Background_Horizalign.BG_HORIZALIGN_RIGHT, background.GetHorizalign());
            Assert.Equal(C_Background_Vertalign.BG_VERTALIGN_BOTTOM, background.GetVertalign());
            Assert.Equal(12, background.GetXOffset());
            Assert.Equal(-8, background.GetYOffset());
            Assert.True(background.IsAllowsView());
            Assert.False(background.IsAllowsPrint());
            Assert.Equal("1", background.GetPages());
            Assert.Null(background.GetImage());
            Assert.Contains("page 2 text", document.PageAtIndex(1).GetString());
            document.Release();
        }

        [Fact]
        public void ImageBackgroundIsPlacedReadBackAndCleared()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("page 1 text", "page 2 text"));
            CPDFBackground background = document.GetBackground();
            Assert.True(background.SetBackgroundType(C_Background_Type.BG_TYPE_IMAGE));
            byte[] bgra = { 0, 0, 255, 255, 0, 255, 0, 255, 255, 0, 0, 255, 10, 20, 30, 255 };
            Assert.True(background.SetImage(bgra, 2, 2, C_Scale_Type.fitCenter));
            Assert.True(background.Update());
            Assert.Equal(1, PageMarks.ExtractedImages(document, "1"));
            Assert.Equal(1, PageMarks.ExtractedImages(document, "2"));

            Bitmap image = document.GetBackground().GetImage();
            Assert.Equal(new Size(2, 2), image.Size);
            Assert.Equal(Color.FromArgb(255, 255, 0, 0), image.GetPixel(0, 0));
            Assert.Equal(Color.FromArgb(255, 30, 20, 10), image.GetPixel(1, 1));

            Assert.True(background.Clear());
            Assert.Equal(0, PageMarks.ExtractedImages(document, "1"));
            Assert.Equal(C_Background_Type.BG_TYPE_COLOR, document.GetBackground().GetBackgroundType());
            document.Release();
        }

        [Fact]
        public void BackgroundIsOptionalContentShownAndPrintedAsAllowed()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("page 1 text"));
            CPDFBackground background = document.GetBackground();
            Assert.True(background.SetAllowsView(false) && background.SetAllowsPrint(true));
            Assert.True(background.Update());
            string saved = PageMarks.SavedText(document);
            Assert.Contains("/OCProperties", saved);
            Assert.Contains("/OFF [", saved);
            Assert.Contains("/ViewState /OFF", saved);
            Assert.Contains("/PrintState /ON", saved);
            Assert.True(background.Clear());
            Assert.DoesNotContain("/OCProperties", PageMarks.SavedText(document));
            document.Release();
        }

        [Fact]
        public void ImageFileIsReadWithItsMaskAndAMissingOneIsRefused()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("page 1 text"));
            CPDFBackground background = document.GetBackground();
            Assert.True(background.SetBackgroundType(C_Background_Type.BG_TYPE_IMAGE));
            string image = TestPdf.TempPath(".png"), mask = TestPdf.TempPath(".png");
            Assert.False(background.SetImage(image, "", C_Scale_Type.fitXY));
            using (var red = new Bitmap(1, 1))
            {
                red.SetPixel(0, 0, Color.Red);
                red.Save(image);
                red.SetPixel(0, 0, Color.FromArgb(255, 100, 100, 100));
                red.Save(mask);
            }
            Assert.True(background.SetImage(image, mask, C_Scale_Type.fitXY));
            Assert.True(background.Update());
            Assert.Equal(Color.FromArgb(100, 255, 0, 0), document.GetBackground().GetImage().GetPixel(0, 0));
            document.Release();
        }

        [Fact]
        public void ImageIsRefusedOnAColourBackground()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("page 1 text"));
            CPDFBackground background = document.GetBackground();
            Assert.True(background.SetBackgroundType(C_Background_Type.BG_TYPE_COLOR));
            Assert.False(background.SetImage(new byte[16], 2, 2, C_Scale_Type.fitXY));
            document.Release();
        }
    }
}
