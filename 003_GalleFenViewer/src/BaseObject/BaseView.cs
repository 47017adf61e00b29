/*
 * Renders one frame onto a single DrawingVisual: first a background rectangle sized to the
 * viewport, then each page's pre-rendered Bgra32 pixel blocks at their paint rectangles. The
 * setters only store the frame and the brush. Nothing is drawn until Draw runs, so callers set the
 * data first and then call Draw.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MiveVo.BaseObject
{
    public class BaseView : BaseDraw
    {
        /// <summary>
        /// Stays gray until SetBackgroundBrush replaces it.
        /// </summary>
        private SolidColorBrush BackgroundBrush { get; set; } = Brushes.Gray;
        private RenderFrame renderData { get; set; } = null;
        WriteableBitmap DrawBitmap = null;
        internal BaseView()
        {

        }
        public void SetBackgroundBrush(SolidColorBrush brush)
        {
            BackgroundBrush = brush;
        }

        internal void UpdataRenderFrame(RenderFrame renderFrame)
        {
            renderData = renderFrame;
        }

        private void SetColor(WriteableBitmap wb)
        {
            var rect = new Int32Rect(0, 0, (int)wb.Width, (int)wb.Height);
            var data = new byte[(int)wb.Width * (int)wb.Height * wb.Format.BitsPerPixel / 8];
            Random random = new Random();
            for (int y = 0; y < wb.PixelHeight; y++)
            {
                for (int x = 0; x < wb.PixelWidth; x++)
                {
                    int c = 0;
                    int g = 0;
                    int r = 0;
                    int b = 0;

                    int pos = (x + y * wb.PixelWidth) * wb.Format.BitsPerPixel / 8;

                    data[pos] = (byte)b;
                    data[pos + 1] = (byte)r;
                    data[pos + 2] = (byte)g;
                    data[pos + 3] = (byte)c;
                }

                var stride = wb.PixelWidth * wb.Format.BitsPerPixel / 8;
                wb.Lock();
                wb.WritePixels(rect, data, stride, 0);
                wb.Unlock();
            }
        }
        /// <summary>
        /// Height comes first in the parameter list. If no frame has been set, nothing is redrawn
        /// and the visual keeps its previous content.
        /// </summary>
        public void Draw(double ActualHeight, double ActualWidth)
        {
            if (renderData != null)
            {
                var dc = Open();
                Rect backRect = new Rect(0, 0, Helper.DpiHelper.StandardNumToCurrentNum(ActualWidth), Helper.DpiHelper.StandardNumToCurrentNum(ActualHeight));
                dc.DrawRectangle(BackgroundBrush, null, backRect);
                foreach (int pageIndex in renderData.Renders.Keys)
                {
                    foreach (RenderData renderData1 in renderData.Renders[pageIndex])
                    {
                        // Entries with no pixels are skipped rather than drawn as empty images.
                        if (renderData1.ImageData == null || renderData1.ImageData.Length == 0)
                            continue;

                        Rect paintRect = Helper.DpiHelper.StandardRectToCurrentRect(renderData1.PaintRect);
                        // Fractions are truncated: a rect of (10.7, 20.2, 100.9 × 50.5) becomes
                        // (10, 20, 100 × 50), and the bitmap takes that size.
                        Int32Rect int32Rect = new Int32Rect((int)(paintRect.Left), (int)paintRect.Top, (int)paintRect.Width, (int)paintRect.Height);

                        WriteableBitmap bitmap = new WriteableBitmap(int32Rect.Width, int32Rect.Height, 96, 96, PixelFormats.Bgra32, null);
                        Int32Rect srcRect = new Int32Rect(0, 0, int32Rect.Width, int32Rect.Height);
                        // ImageData must hold Bgra32 rows at the bitmap's BackBufferStride, at
                        // least stride × height bytes, or WritePixels fails.
                        bitmap.WritePixels(srcRect, renderData1.ImageData, bitmap.BackBufferStride, 0);

                        Rect standRect = new Rect(int32Rect.X, int32Rect.Y, int32Rect.Width, int32Rect.Height);
                        // The truncated pixel rect is mapped back to standard units for placement.
                        dc.DrawImage(bitmap, Helper.DpiHelper.CurrentRectToStandardRect(standRect));
                    }
                }

                // Closing the context commits everything drawn since Open.
                Present();
            }
        }
    }
}
