/*
 * Creates a redaction-erase area: the user drags a rectangle drawn with a translucent pen and fill
 * from RedactionEraseArgs, and on save it is converted to PDF page coordinates and passed to the
 * page's ErasureRedaction. The constructor builds the pen and brush once and DrawRaw rescales the
 * pen to the zoom on each paint. ProcessSave needs Document and PageIndex, and refreshes PageView
 * only when the erase succeeds and PageView has been set.
 */
using GalleFen.PDFAnnotation;
using GalleFen.PDFPage;
using MiveVo.PdfViewer;
using System;
using System.Security.AccessControl;
using System.Windows;
using System.Windows.Media;
using static GalleFen.PDFAnnotation.CPDFAnnotation;
using System.Windows.Ink;

namespace MiveVo
{
    internal class RedactionEraseCreate : SimpleShapeCreate
    {
        public SolidColorBrush FillBrush;
        public Pen DrawPen;
        /// <summary>
        /// Set from outside; when null, a successful erase still happens but the view is not
        /// refreshed.
        /// </summary>
        public PagesViewer PageView;
        public double PenThickness;
        public RedactionEraseCreate(AnnotEvent.AnnotHandlerEventArgs Args) : base(Args)
        {
            AnnotEvent.RedactionEraseArgs args = Args as AnnotEvent.RedactionEraseArgs;
            // Transparency from 0 to 1 becomes the alpha byte, e.g. the default 0.55 gives 140; it
            // is written into the args object's own colour fields, so the caller's args keep it.
            args.LineColor.A = (byte)(args.Transparency * 255);
            if (args.HasBgColor)
            {
                args.BgColor.A = (byte)(args.Transparency * 255);
                FillBrush = new SolidColorBrush(args.BgColor);
            }
            else
            {
                FillBrush = new SolidColorBrush(Colors.Transparent);
            }
            PenThickness = args.LineWidth;
            DrawPen = new Pen(new SolidColorBrush(args.LineColor), PenThickness);
            if (args.LineDash != null && args.LineDash.Dashes.Count > 0)
            {
                DashStyle dash = new DashStyle();
                foreach (var item in args.LineDash.Dashes)
                {
                    // Dash lengths are divided by LineWidth because WPF measures dashes in pen
                    // thicknesses; e.g. a dash of 4 with width 2 becomes 2, which draws 4 long at
                    // thickness 2.
                    dash.Dashes.Add(item / args.LineWidth);
                }
                DrawPen.DashStyle = dash;
                DrawPen.DashCap = PenLineCap.Flat;
            }
        }

        protected override void DrawRaw()
        {
            // Recomputed from the base width on each paint and rounded up to whole pixels, e.g.
            // width 1 at zoom 1.5 gives 2.
            DrawPen.Thickness = (int)Math.Ceiling(PenThickness * ZoomFactor);

            Rect rect = new Rect(mLeft, mUp, (mRight - mLeft), (mDown - mUp));

            var halfStrokeWidth = (int)Math.Ceiling(DrawPen.Thickness / 2.0);
            double MinWidth = rect.Width - halfStrokeWidth * 2;
            double MinHeight = rect.Height - halfStrokeWidth * 2;

            if (MinWidth > 0 && MinHeight > 0)
            {
                var normalRect = new Rect((int)rect.Left + halfStrokeWidth, (int)rect.Top + halfStrokeWidth,
                                        (int)rect.Width - halfStrokeWidth * 2, (int)rect.Height - halfStrokeWidth * 2);
                // Draw outer rectangle
                DrawContext?.DrawRectangle(null, DrawPen, normalRect);

                // The fill is inset by the rounded-down half width inside the stroked rectangle
                // and drawn after the outline.
                halfStrokeWidth = (int)Math.Floor(DrawPen.Thickness / 2.0);
                if (normalRect.Width - halfStrokeWidth * 2 > 0 && normalRect.Height - halfStrokeWidth * 2 > 0)
                {
                    var innerRect = new Rect(normalRect.Left + halfStrokeWidth, normalRect.Top + halfStrokeWidth,
                                         normalRect.Width - 2 * halfStrokeWidth, normalRect.Height - 2 * halfStrokeWidth);
                    // Draw background rectangle
                    DrawContext?.DrawRectangle(FillBrush, null, innerRect);
                }
            }
        }

        public override bool ProcessSave()
        {
            if (Document != null)
            {
                CPDFPage page = Document.PageAtIndex(PageIndex, true);
                if(page != null)
                {
                    var adjust = Helpers.GetDpiRelatedRect(new Rect(mLeft, mUp, (mRight - mLeft), (mDown - mUp)));
                    // Removes the page's screen origin, undoes the zoom, adds the crop offset,
                    // then scales by Helpers.InvertScaleFactor.
                    this.ClientRect = new Rect((adjust.Left - PageBound.Left) / ZoomFactor + CropLeft, (adjust.Top - PageBound.Top) / ZoomFactor + CropTop, adjust.Width / ZoomFactor, adjust.Height / ZoomFactor);
                    Rect PdfRect = new Rect(ClientRect.Left * Helpers.InvertScaleFactor, ClientRect.Top * Helpers.InvertScaleFactor, ClientRect.Width * Helpers.InvertScaleFactor, ClientRect.Height * Helpers.InvertScaleFactor);
                   
                    if (page.ErasureRedaction(page.PagePtr, PdfRect) && PageView != null)
                    {
                        PageView.ImagePickHelper?.ClearImageItem();
                        PageView.RefreshPagesView();
                    }
                }
            }
            // Always returns false, whether or not the erase succeeded.
            return false;
        }
    }
}
