/*
 * Lets the user drag out a rectangular area on a page, drawing it with the shared active pen and
 * brush, and converts that area to PDF page coordinates on request. DrawRaw paints an inset
 * outline and fill from the mLeft/mUp/mRight/mDown bounds, and GetPDFAreaRect maps the same bounds
 * through page offset, zoom and crop into PDF units.
 */
using GalleFen.PDFAnnotation;
using GalleFen.PDFPage;
using MiveVo.PdfViewer;
using System;
using System.Windows;

namespace MiveVo.AnnotEdit
{
    internal class AreaSelectTool : SimpleShapeCreate
    {
        public AreaSelectTool(AnnotEvent.AnnotHandlerEventArgs Args) : base(Args)
        { }

        public AreaSelectTool() : base(new AnnotEvent.AnnotHandlerEventArgs())
        {
        }

        protected override void DrawRaw()
        {
            var drawPen = CommonDrawData.ActivePen;
            var fillBrush = CommonDrawData.ActiveBrush;

            Rect rect = new Rect(mLeft, mUp, (mRight - mLeft), (mDown - mUp));

            // The stroke is inset by the rounded-up half pen width so its outer edge stays inside
            // the dragged area; e.g. thickness 3 gives an inset of 2, and a drag 4 or less wide or
            // high draws nothing.
            var halfStrokeWidth = (int)Math.Ceiling(drawPen.Thickness / 2.0);
            double MinWidth = rect.Width - halfStrokeWidth * 2;
            double MinHeight = rect.Height - halfStrokeWidth * 2;

            if (MinWidth > 0 && MinHeight > 0)
            {
                var normalRect = new Rect((int)rect.Left + halfStrokeWidth, (int)rect.Top + halfStrokeWidth,
                                        (int)rect.Width - halfStrokeWidth * 2, (int)rect.Height - halfStrokeWidth * 2);
                // Draw outer rectangle
                DrawContext?.DrawRectangle(null, drawPen, normalRect);

                // The fill uses the rounded-down half width (1 for thickness 3), so it starts
                // under the inner half of the stroke.
                halfStrokeWidth = (int)Math.Floor(drawPen.Thickness / 2.0);
                if (normalRect.Width - halfStrokeWidth * 2 > 0 && normalRect.Height - halfStrokeWidth * 2 > 0)
                {
                    var innerRect = new Rect(normalRect.Left + halfStrokeWidth, normalRect.Top + halfStrokeWidth,
                                         normalRect.Width - 2 * halfStrokeWidth, normalRect.Height - 2 * halfStrokeWidth);
                    // Draw background rectangle
                    DrawContext?.DrawRectangle(fillBrush, null, innerRect);
                }
            }
        }

        public Rect GetPDFAreaRect()
        {
            try
            {
                CalcVisualBound();
                Rect result = Helpers.GetDpiRelatedRect(new Rect(mLeft, mUp, (mRight - mLeft), (mDown - mUp)));
                // Subtracts the page's on-screen origin, undoes the zoom and adds the crop offset;
                // e.g. left 300, page left 100, zoom 2, crop 10 gives 110.
                this.ClientRect = new Rect((result.Left - PageBound.Left) / ZoomFactor + CropLeft, (result.Top - PageBound.Top) / ZoomFactor + CropTop, result.Width / ZoomFactor, result.Height / ZoomFactor);
                Rect PdfRect = new Rect(ClientRect.Left * Helpers.InvertScaleFactor, ClientRect.Top * Helpers.InvertScaleFactor, ClientRect.Width * Helpers.InvertScaleFactor, ClientRect.Height * Helpers.InvertScaleFactor);
                return PdfRect;
            }
            catch (Exception)
            {
            }
            // Any exception from CalcVisualBound or the conversion yields Rect.Empty, which
            // callers can test with IsEmpty.
            return Rect.Empty;
        }
    }
}
