/*
 * Renders an annotation that has no dedicated element into a cached bitmap and draws that bitmap
 * on the page. GetAnnotImage asks the annotation core to rasterize itself into a BGRA buffer,
 * sized from ClientRect and the zoom and capped by the viewport, then wraps the pixels in a
 * PNG-backed BitmapImage rotated to the page rotation. DrawRaw rebuilds the bitmap only when none
 * exists or the rotation has changed, and ArrangeZoom rebuilds it only when the zoom changes.
 */
using GalleFen;
using GalleFen.PDFAnnotation;
using MiveVo.PdfViewer;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MiveVo
{
    internal class UnknowAnnot : VisualElement
    {
        public BitmapImage PaintBitmap;
        /// <summary>
        /// 缓存上一次批注画图的时候对应pdf页面的旋转情况，用于避免重复渲染
        /// </summary>
        int PageRotation;
        public UnknowAnnot(CPDFAnnotation AnnotCore, int AnnotIndex) : base(AnnotCore, AnnotIndex)
        {
            if (AnnotCore.Page != null)
            {
                // Seeds the cached rotation from the page so the first draw compares against the
                // real value; with no page it stays 0.
                PageRotation = AnnotCore.Page.Rotation;
            }
        }

        /// <summary>
        /// Every point hit is reported as a hit on the parent viewer rather than on this visual.
        /// </summary>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            return new PointHitTestResult(VisualParent as PagesViewer, hitTestParameters.HitPoint);
        }

        protected override void DrawRaw()
        {
            // The rotation is baked into both the bitmap's pixel size and its Rotation property,
            // so any change makes the cached image stale.
            if (PaintBitmap == null || PageRotation != Rotation)
            {
                PageRotation = Rotation;
                GetAnnotImage(this.CurrentZoom);
            }

            // Transparency runs 0 to 255 and is mapped to 0 to 1 opacity, so 128 gives about 0.5;
            // the Pop below closes this push.
            DrawContext?.PushOpacity(AnnotCore.GetTransparency() / 255.0);
            Rect rt = Helpers.GetDpiUnrelatedRect(PaintRect);
            //由于在dpi比较大的时候，可能出现画面上出现模糊或者白线的情况，这里对批注的rect进行强制转换，在不影响渲染的大小的同时解决了问题
            DrawContext?.DrawImage(PaintBitmap, new Rect((int)rt.Left, (int)rt.Top, (int)rt.Width, (int)rt.Height));
            DrawContext?.Pop();
        }

        /// <summary>
        /// 设置批注元素对应的缩放状态
        /// </summary>
        /// <param name="zoom"></param>
        public override void ArrangeZoom(double zoom)
        {
            // An unchanged zoom skips both the base update and the costly re-render.
            if (zoom != CurrentZoom)
            {
                base.ArrangeZoom(zoom);
                GetAnnotImage(zoom);
            }
        }

        private void GetAnnotImage(double CurrentZoom)
        {
            CPDFAnnotation annot = this.AnnotCore;
            //批注有效并且渲染的尺寸没有大于默认的最大缩放比例
            if (annot.IsValid() && CurrentZoom <= 8)
            {
                // The pixel size is the client rect scaled by the zoom, clamped to at least 1x1 so
                // the buffer is never empty.
                int width = (int)(ClientRect.Width * CurrentZoom);
                width = width < 1 ? 1 : width;
                int height = (int)(ClientRect.Height * CurrentZoom);
                height = height < 1 ? 1 : height;

                PagesViewer pagesViewer = this.VisualParent as PagesViewer;
                int max = 500;
                int maxh = 500;
                if (pagesViewer != null)
                {
                    max = (int)Math.Min(pagesViewer.ViewportWidth, max);
                    maxh = (int)Math.Min(pagesViewer.ViewportHeight, maxh);
                }
                //根据视图尺寸对批注进行图像大小限制，这里不一定是完全正确的，但是可以比较大4減少所分配的内存。
                double maxScale = Math.Min(Math.Min(max / (double)width, maxh / (double)height), 1);

                width = Math.Max(1, (int)(maxScale * width));
                height = Math.Max(1, (int)(maxScale * height));

                Rect cRect = new Rect(0, 0, width, height);

                Matrix m = new Matrix();
                // Rotating about the centre by one quarter turn per rotation step swaps the sides
                // on odd steps, so 200x100 at rotation 1 has bounds of 100x200 and the buffer
                // matches the rotated output.
                m.RotateAt(-90 * PageRotation, width / 2, height / 2);
                cRect.Transform(m);

                byte[] buffer = new byte[(int)cRect.Width * (int)cRect.Height * 4];
                annot.RenderAnnot((int)cRect.Width, (int)cRect.Height, buffer, CPDFAppearanceType.Normal);

                WriteableBitmap writeableBitmap = new WriteableBitmap((int)cRect.Width, (int)cRect.Height, Helpers.Dpi, Helpers.Dpi, System.Windows.Media.PixelFormats.Bgra32, null);
                writeableBitmap.WritePixels(new Int32Rect(0, 0, (int)cRect.Width, (int)cRect.Height), buffer, (int)cRect.Width * 4, 0);

                // Encoding to PNG and loading with OnLoad turns the writeable bitmap into a
                // BitmapImage whose Rotation can be set, which is only allowed between BeginInit
                // and EndInit.
                PaintBitmap = new BitmapImage();
                MemoryStream outStream = new MemoryStream();
                PngBitmapEncoder enc = new PngBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(writeableBitmap));
                enc.Save(outStream);
                outStream.Seek(0, SeekOrigin.Begin);

                PaintBitmap.BeginInit();
                PaintBitmap.StreamSource = outStream;
                PaintBitmap.CacheOption = BitmapCacheOption.OnLoad;
                // The integer casts straight onto the Rotation enum, where 1 is Rotate90, 2 is
                // Rotate180 and 3 is Rotate270.
                PaintBitmap.Rotation = (System.Windows.Media.Imaging.Rotation)PageRotation;
                PaintBitmap.EndInit();
            }
        }
    }
}
