/*
 * Builds an ellipse annotation from a dragged rectangle. The constructor turns the circle
 * arguments into a WPF fill brush and a pen scaled by ZoomFactor. DrawRaw previews the shape from
 * the base class bounds mLeft, mUp, mRight and mDown. ProcessSave converts those screen bounds to
 * page coordinates, then SaveInternal writes a circle annotation into the PDF page. After a
 * successful save the arguments are kept in CreatedArgs, and GetAnnotEventArgs copies them into a
 * fresh argument object for callers.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using MiveVo;
using MiveVo.AnnotEvent;
using GalleFen.PDFAnnotation;
using GalleFen.Import;
using GalleFen.PDFDocument;
using GalleFen.PDFPage;
using System.Windows;
using System.Windows.Media;

namespace MiveVo
{
    class CircleCreate : SimpleShapeCreate
    {
        /// <summary>
        /// Interior brush for the preview, transparent when the arguments have no background color.
        /// </summary>
        public SolidColorBrush FillBrush;
        public Pen DrawPen;
        /// <summary>
        /// Line width in page units; DrawPen uses it times ZoomFactor, while SaveInternal writes
        /// this unscaled value.
        /// </summary>
        private double PenThickness;

        public CircleCreate(AnnotHandlerEventArgs Args) : base(Args)
        {
            // Args is expected to be CircleAnnotArgs; the alpha changes below are written back
            // into that same object, which later becomes CreatedArgs.
            AnnotEvent.CircleAnnotArgs argsTemp = Args as AnnotEvent.CircleAnnotArgs;
            // Transparency in the 0 to 1 range becomes the alpha; the cast truncates, so 0.5 gives
            // 127 here, while SaveInternal rounds the same value to 128.
            argsTemp.LineColor.A = (byte)(argsTemp.Transparency * 255);
            if (argsTemp.HasBgColor)
            {
                argsTemp.BgColor.A = (byte)(argsTemp.Transparency * 255);
                FillBrush = new SolidColorBrush(argsTemp.BgColor);
            }
            else
            {
                FillBrush = new SolidColorBrush(Colors.Transparent);
            }

            PenThickness = argsTemp.LineWidth;
            // Thickness is scaled so the preview matches the zoomed page, e.g. width 2 at zoom 1.5
            // draws 3 pixels.
            DrawPen = new Pen(new SolidColorBrush(argsTemp.LineColor), PenThickness * ZoomFactor);
            if (argsTemp.LineDash != null && argsTemp.LineDash.Dashes.Count > 0)
            {
                DashStyle dashStyle = new DashStyle();
                foreach (var item in argsTemp.LineDash.Dashes)
                {
                    // WPF dash lengths are multiples of the pen thickness, so each length is
                    // divided by the line width, e.g. a dash of 6 with width 2 becomes 3.
                    dashStyle.Dashes.Add(item / argsTemp.LineWidth);
                }
                DrawPen.DashStyle = dashStyle;
                // Flat caps keep each dash at its set length, because round or square caps would
                // extend it past its ends.
                DrawPen.DashCap = PenLineCap.Flat;
            }
        }

        protected override void DrawRaw()
        {
            // The bounds must give a non-negative width and height, because Rect throws on a
            // negative size.
            Rect tempRect = new Rect(this.mLeft, this.mUp, this.mRight - this.mLeft, this.mDown - this.mUp);

            double thickness = this.DrawPen.Thickness;
            double horizontal = tempRect.Left + tempRect.Width / 2;
            double vertical = tempRect.Top + tempRect.Height / 2;
            // WPF centers a stroke on the outline, so insetting the radius by the full thickness
            // keeps the outer edge half a thickness inside the rect, e.g. width 100 and thickness
            // 4 give radius 46 and an outer edge at 48.
            double horRadius = tempRect.Width / 2 - thickness;
            double verRadius = tempRect.Height / 2 - thickness;
            // When the shape is too small to inset, e.g. width 6 with thickness 4 gives radius -1,
            // the whole rect is drawn as a solid ellipse in the line color.
            if (horRadius <= 0 || verRadius <= 0)
            {
                this.DrawContext?.DrawEllipse(this.DrawPen.Brush, null, new Point(horizontal, vertical), tempRect.Width / 2, tempRect.Height / 2);
                return;
            }
            this.DrawContext?.DrawEllipse(null, this.DrawPen, new Point(horizontal, vertical), horRadius, verRadius);

            // The int cast skips the fill when a radius is below one pixel, e.g. 0.6; the fill
            // uses the same radii as the stroke and is drawn after it, so it covers the stroke's
            // inner half.
            if ((int)(tempRect.Width / 2 - thickness) > 0 && (int)(tempRect.Height / 2 - thickness) > 0)
            {
                this.DrawContext?.DrawEllipse(FillBrush, null, new Point(horizontal, vertical), tempRect.Width / 2 - thickness, tempRect.Height / 2 - thickness);
            }
        }

        public override bool ProcessSave()
        {
            // Screen to page mapping: subtract the page origin, divide by zoom, add the crop
            // offset, e.g. left 250, PageBound.Left 50, zoom 2 and CropLeft 10 give 110.
            Rect tempRect = Helpers.GetDpiRelatedRect(new Rect(this.mLeft, this.mUp, this.mRight - this.mLeft, this.mDown - this.mUp));
            this.ClientRect = new Rect((tempRect.Left - this.PageBound.Left) / ZoomFactor + CropLeft,
                   (tempRect.Top - this.PageBound.Top) / ZoomFactor + CropTop,
                   tempRect.Width / this.ZoomFactor,
                   tempRect.Height / this.ZoomFactor);

            return this.SaveInternal();
        }

        /// <summary>
        /// Returns false for an empty rect, a failed annotation creation or any exception, which is
        /// swallowed.
        /// </summary>
        internal override bool SaveInternal()
        {
            try
            {
                if (this.ClientRect.Width > 0 &&
                    this.ClientRect.Height > 0)
                {
                    CPDFPage page = this.Document.PageAtIndex(PageIndex, true);
                    CPDFCircleAnnotation annot = page.CreateAnnot(C_ANNOTATION_TYPE.C_ANNOTATION_CIRCLE) as CPDFCircleAnnotation;
                    if (annot == null)
                    {
                        return false;
                    }

                    AnnotEvent.CircleAnnotArgs stampAnnotArgs = this.AnnotArgs as AnnotEvent.CircleAnnotArgs;

                    // The page-space rect is scaled by Helpers.InvertScaleFactor before it is
                    // written to the PDF.
                    Rect adjClientRect = new Rect(this.ClientRect.Left * Helpers.InvertScaleFactor,
                    this.ClientRect.Top * Helpers.InvertScaleFactor,
                    this.ClientRect.Width * Helpers.InvertScaleFactor,
                    this.ClientRect.Height * Helpers.InvertScaleFactor);

                    // Only RGB is written; opacity goes separately through SetTransparency.
                    byte[] lineColor = new byte[] { stampAnnotArgs.LineColor.R, stampAnnotArgs.LineColor.G, stampAnnotArgs.LineColor.B };
                    annot.SetLineColor(lineColor);
                    if (stampAnnotArgs.HasBgColor)
                    {
                        byte[] bgColor = new byte[] { stampAnnotArgs.BgColor.R, stampAnnotArgs.BgColor.G, stampAnnotArgs.BgColor.B };
                        annot.SetBgColor(bgColor);
                    }
                    else
                    {
                        annot.ClearBgColor();
                    }
                    byte transparency = (byte)Math.Round(stampAnnotArgs.Transparency * 255);
                    annot.SetTransparency(transparency);
                    annot.SetLineWidth((float)this.PenThickness);

                    // CRect gets left, then the WPF Bottom (the larger y), then right, then Top.
                    annot.SetRect(new CRect((float)adjClientRect.Left,
                                                        (float)adjClientRect.Bottom,
                                                        (float)adjClientRect.Right,
                                                        (float)adjClientRect.Top));

                    // A null LineDash leaves the border style unchanged, an empty list sets solid,
                    // and otherwise the raw dash lengths are written, not the width-divided ones
                    // used by the preview.
                    if (stampAnnotArgs.LineDash != null)
                    {
                        if (stampAnnotArgs.LineDash.Dashes.Count == 0)
                        {
                            annot.SetBorderStyle(C_BORDER_STYLE.BS_SOLID, new float[0]);
                        }
                        else
                        {
                            List<float> fs = new List<float>();
                            foreach (var item in stampAnnotArgs.LineDash.Dashes)
                            {
                                fs.Add((float)item);
                            }

                            annot.SetBorderStyle(C_BORDER_STYLE.BS_DASHDED, fs.ToArray());
                        }
                    }
                    if (stampAnnotArgs.Content != null && stampAnnotArgs.Content != string.Empty)
                    {
                        annot.SetContent(stampAnnotArgs.Content);
                    }
                    annot.SetCreationDate(Helpers.GetCurrentPdfTime());
                    if (stampAnnotArgs.Author != null && stampAnnotArgs.Author != string.Empty)
                    {
                        annot.SetAuthor(stampAnnotArgs.Author);
                    }
                    // The lock flag is written only when it differs from the new annotation's
                    // value.
                    if (annot.GetIsLocked() != stampAnnotArgs.Locked)
                    {
                        annot.SetIsLocked(stampAnnotArgs.Locked);
                    }

                    // The appearance is regenerated after every property is set and before
                    // ReleaseAnnot; annot is not used after release.
                    annot.UpdateAp();
                    annot.ReleaseAnnot();

                    stampAnnotArgs.ClientRect = this.ClientRect;
                    stampAnnotArgs.PageIndex = this.PageIndex;
                    // The new annotation is taken to be the last one on the page, e.g. with three
                    // earlier annotations its index is 3.
                    stampAnnotArgs.AnnotIndex = page.GetAnnotCount() - 1;
                    AnnotIndex = stampAnnotArgs.AnnotIndex;

                    this.CreatedArgs = stampAnnotArgs;
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Returns null until a save succeeds; ClientRect comes from this tool, and LineDash is
        /// shared with CreatedArgs, not copied.
        /// </summary>
        public override object GetAnnotEventArgs()
        {
            AnnotEvent.CircleAnnotArgs args = new AnnotEvent.CircleAnnotArgs();
            if (CreatedArgs != null)
            {
                AnnotEvent.CircleAnnotArgs temp = this.CreatedArgs as AnnotEvent.CircleAnnotArgs;
                args.ClientRect = this.ClientRect;
                args.PageIndex = this.CreatedArgs.PageIndex;
                args.AnnotIndex = this.CreatedArgs.AnnotIndex;
                args.LineColor = temp.LineColor;
                args.BgColor = temp.BgColor;
                args.LineDash = temp.LineDash;
                args.Transparency = temp.Transparency;
                args.LineWidth = temp.LineWidth;
                args.Author = temp.Author;
                args.Content = temp.Content;
                args.Locked = temp.Locked;
                return args;
            }
            return null;
        }
    }
}
