using System;
using System.Linq;
using System.Runtime.InteropServices;
using GalleFen.PDFDocument;
using GalleFen.PDFPage;
using Xunit;

namespace GalleFen.Desk.Tests
{
    public class RenderTests
    {
        [Fact]
        public void RenderPageBitmapFillsTheBufferWithTheBackground()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("page 1 text"));
            CPDFPage page = document.PageAtIndex(0);

            // a thumbnail: white, 4 bytes a pixel, nothing written past the size asked
            byte[] thumbnail = new byte[61 * 79 * 4 + 4];
            page.RenderPageBitmap(0, 0, 61, 79, uint.MaxValue, thumbnail, 1, true);
            Assert.True(thumbnail.Take(61 * 79 * 4).All(b => b == 0xFF));
            Assert.True(thumbnail.Skip(61 * 79 * 4).All(b => b == 0));

            // a zoomed area into a caller's native buffer, in a chosen colour (A=255 R=255 G=239 B=178)
            IntPtr buffer = Marshal.AllocHGlobal(200 * 100 * 4);
            page.RenderPageBitmapWithMatrix(2f, new System.Windows.Rect(100, 300, 200, 100), 4294963122, buffer, 0);
            byte[] pixels = new byte[200 * 100 * 4];
            Marshal.Copy(buffer, pixels, 0, pixels.Length);
            Marshal.FreeHGlobal(buffer);
            Assert.Equal(Enumerable.Repeat(new byte[] { 178, 239, 255, 255 }, 200 * 100).SelectMany(b => b), pixels);
            document.Release();
        }
    }
}
