/*
 * Renders a PDF square annotation as a WPF drawing and keeps its pen and fill brush in step with
 * the annotation object. The constructor builds the pen, fill brush and dash pattern from the
 * annotation's line color, background, width, transparency and dash array. ArrangeZoom rescales
 * the pen from the stored unscaled width, and DrawRaw paints an inset outline and then fills the
 * interior. GetAnnotEventArgs and GetAnnotAttrib report the current state. UpdateAnnotInternal
 * applies only the attributes listed as changed, writes them back to the annotation when saving is
 * requested, and redraws when asked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using GalleFen.PDFAnnotation;
using MiveVo.AnnotEvent;
using MiveVo.PdfViewer;

namespace MiveVo
{
    class SquareAnnotVisual : AnnotVisualRect
    {
        /// <summary>
        /// Line width at zoom 1. Pen thickness is recomputed from it on every zoom change, so
        /// rounding never compounds across zooms.
        /// </summary>
        private double PenThickness;
        public SquareAnnotVisual(CPDFAnnotation annotCore, int AnnotIndex) : base(annotCore, AnnotIndex)
        {
            CPDFSquareAnnotation squareAnnot = annotCore as CPDFSquareAnnotation;
            // LineColor is read as three bytes in R, G, B order, and the pen starts at the
            // annotation's unscaled line width.
            DrawPen = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromRgb(squareAnnot.LineColor[0], squareAnnot.LineColor[1], squareAnnot.LineColor[2])), squareAnnot.LineWidth);
            PenThickness = squareAnnot.LineWidth;
            if(squareAnnot.HasBgColor)
            {
                FillBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(squareAnnot.BgColor[0], squareAnnot.BgColor[1], squareAnnot.BgColor[2]));
            }
            else
            {
                FillBrush = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
            }
            // Transparency is a byte from 0 to 255 mapped to a WPF opacity from 0 to 1, so 128
            // gives about 0.502. Pen and fill share the same opacity.
            DrawPen.Brush.Opacity = squareAnnot.Transparency / 255.0;
            FillBrush.Opacity = squareAnnot.Transparency / 255.0;
            // A zero line width skips dashing entirely, which also keeps the division below from
            // dividing by zero.
            if (squareAnnot.Dash != null && squareAnnot.Dash.Length > 0 && squareAnnot.LineWidth > 0.0)
            {
                DashStyle dashStyle = new DashStyle();
                foreach (float value in squareAnnot.Dash)
                {
                    // WPF dash lengths are multiples of pen thickness, so each stored length is
                    // divided by the line width: a dash of 6 at width 2 becomes 3. Flat caps stop
                    // dashes from growing past their length.
                    dashStyle.Dashes.Add(value / squareAnnot.LineWidth);
                }
                DrawPen.DashStyle = dashStyle;
                DrawPen.DashCap = PenLineCap.Flat;
            }
        }
        protected override void DrawRaw()
        {
            // Half the pen thickness, rounded up to a whole number, so thickness 5 gives 3. The
            // outline is inset by this much so a stroke centred on its edge stays inside the paint
            // rect.
            int halfThickness = (int)Math.Ceiling(DrawPen.Thickness / 2);
            Rect usabelPaintRect = Helpers.GetDpiUnrelatedRect(PaintRect);
            double usableWidth = usabelPaintRect.Width - halfThickness * 2;
            double usableHeight = usabelPaintRect.Height - halfThickness * 2;
            // If the inset leaves no width or height, nothing is drawn, neither outline nor fill.
            if (usableWidth <= 0 || usableHeight <= 0)
            {
                return;
            }
            Rect borderRect = new Rect(usabelPaintRect.Left + halfThickness, usabelPaintRect.Top + halfThickness, usabelPaintRect.Width - halfThickness * 2, usabelPaintRect.Height - halfThickness * 2);
            DrawContext?.DrawRectangle(null, DrawPen, borderRect);

            // The fill is inset again by half the thickness rounded down. With thickness 5 the
            // outline is inset 3 and the fill another 2, so the fill starts 5 units from the paint
            // rect edge.
            halfThickness = (int)Math.Floor(DrawPen.Thickness / 2);
            if((borderRect.Width - halfThickness * 2) <= 0 || (borderRect.Height - halfThickness * 2) <= 0)
            {
                return;
            }
            Rect strokeRect = new Rect(borderRect.Left + halfThickness, borderRect.Top + halfThickness, borderRect.Width - halfThickness * 2, borderRect.Height - halfThickness * 2);
            // The fill is drawn after the outline and with no pen, so it paints over any part of
            // the stroke it overlaps.
            DrawContext?.DrawRectangle(FillBrush, null, strokeRect);
        }
        public override void ArrangeZoom(double CurrentZoom)
        {
            base.ArrangeZoom(CurrentZoom);
            // Thickness is the unscaled width times zoom, rounded up: width 1.5 at zoom 1.5 gives
            // 2.25, which becomes 3.
            DrawPen.Thickness = (int)Math.Ceiling((double)(PenThickness * CurrentZoom));
        }

        public override AnnotHandlerEventArgs GetAnnotEventArgs()
        {
            SquareAnnotArgs squareArgs = new SquareAnnotArgs();
            CPDFSquareAnnotation square = AnnotCore as CPDFSquareAnnotation;
            // Line color is read back from the pen's brush, which the constructor and
            // UpdateAnnotInternal always create as a SolidColorBrush.
            squareArgs.LineColor = (DrawPen.Brush as System.Windows.Media.SolidColorBrush).Color;
            squareArgs.BgColor = FillBrush.Color;
            squareArgs.LineWidth = square.LineWidth;
            squareArgs.Transparency = square.Transparency / 255.0;
            // Unlike the pen, the dash reported here uses the stored absolute lengths, not
            // thickness multiples. An annotation with no dash yields an empty DashStyle.
            DashStyle dashStyle = new DashStyle();
            if (square.Dash != null && square.Dash.Length > 0)
            {
                foreach (float value in square.Dash)
                {
                    dashStyle.Dashes.Add(value);
                }
            }
            squareArgs.LineDash = dashStyle;

            squareArgs.AnnotVisual = this;
            squareArgs.ClientRect = ClientRect;
            squareArgs.AnnotIndex = this.AnnotIndex;
            squareArgs.PageIndex = this.PageIndex;
            squareArgs.CreateTime = square.GetCreationDate();
            squareArgs.UpdateTime = square.GetModifyDate();
            squareArgs.Author = square.GetAuthor();
            squareArgs.Content = square.GetContent();
            squareArgs.Locked = square.GetIsLocked();
            return squareArgs;
        }
        /// <summary>
        /// Each block runs only if its attribute is in ChangedAttribList. IsNeedSave gates writes
        /// to the annotation for thickness, color, fill, transparency, line style and note text.
        /// Locked and Author are written to the annotation whether or not saving is requested.
        /// </summary>
        internal override void UpdateAnnotInternal(AnnotHandlerEventArgs Args)
        {
            CPDFSquareAnnotation annotCore = AnnotCore as CPDFSquareAnnotation;
            SquareAnnotArgs squareArgs = Args as SquareAnnotArgs;
            if(squareArgs.ChangedAttribList.Contains(AnnotAttrib.Thickness))
            {
                // Uses the zoom last passed to ArrangeZoom, so the new width shows at the current
                // zoom.
                DrawPen.Thickness = (int)Math.Ceiling((double)(squareArgs.LineWidth * CurrentZoom));
                PenThickness = squareArgs.LineWidth;
                if(squareArgs.IsNeedSave)
                {
                    annotCore.SetLineWidth((float)squareArgs.LineWidth);
                }
                // A width change also rescales the dash, since dash lengths are held in thickness
                // units. They are divided by the annotation's LineWidth, as in the constructor.
                if(squareArgs.LineDash != null && squareArgs.LineDash.Dashes.Count > 0)
                {
                    DashStyle dashStyle = new DashStyle();
                    foreach ( double value in squareArgs.LineDash.Dashes)
                    {
                        dashStyle.Dashes.Add(value / annotCore.LineWidth);
                    }
                    DrawPen.DashStyle = dashStyle;
                    DrawPen.DashCap = PenLineCap.Flat;
                }
            }
            if(squareArgs.ChangedAttribList.Contains(AnnotAttrib.Color))
            {
                // A new brush replaces the old one, so opacity must be set again. The transparency
                // in the args is already on the 0 to 1 scale.
                DrawPen.Brush = new System.Windows.Media.SolidColorBrush(squareArgs.LineColor.GetRGBColor());
                DrawPen.Brush.Opacity = squareArgs.Transparency;
                if(squareArgs.IsNeedSave)
                {
                    byte[] LineColor = new byte[3] { squareArgs.LineColor.R, squareArgs.LineColor.G, squareArgs.LineColor.B };
                    annotCore.SetLineColor(LineColor);
                }
            }
            if (squareArgs.ChangedAttribList.Contains(AnnotAttrib.FillColor))
            {
                if(squareArgs.HasBgColor)
                {
                    // With a fill, the existing brush is recoloured and keeps its opacity. Without
                    // one, it is replaced by a transparent brush.
                    FillBrush.Color = squareArgs.BgColor.GetRGBColor();
                    if(squareArgs.IsNeedSave)
                    {
                        byte[] bgColor = new byte[3] { squareArgs.BgColor.R, squareArgs.BgColor.G, squareArgs.BgColor.B };
                        annotCore.SetBgColor(bgColor);
                    }
                }
                else
                {
                    FillBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
                    if (squareArgs.IsNeedSave)
                    {
                        annotCore.ClearBgColor();
                    }
                }
            }
            if (squareArgs.ChangedAttribList.Contains(AnnotAttrib.Transparency))
            {
                (DrawPen.Brush as System.Windows.Media.SolidColorBrush).Opacity = squareArgs.Transparency;
                FillBrush.Opacity = squareArgs.Transparency;
                if (squareArgs.IsNeedSave)
                {
                    // Converts 0–1 back to a byte. 0.5 gives 127.5, which Math.Round's default
                    // to-even rule turns into 128.
                    byte Transparency = (byte)Math.Round(squareArgs.Transparency * 255);
                    annotCore.SetTransparency(Transparency);
                }
            }
            if(squareArgs.ChangedAttribList.Contains(AnnotAttrib.LineStyle))
            {
                if(squareArgs.LineDash != null)
                {
                    // An empty dash list means a solid line, saved as the solid border style with
                    // an empty array.
                    if(squareArgs.LineDash.Dashes.Count == 0)
                    {
                        if (squareArgs.IsNeedSave)
                        {
                            annotCore.SetBorderStyle(C_BORDER_STYLE.BS_SOLID, new float[0]);
                        }
                        DrawPen.DashStyle = DashStyles.Solid;
                    }
                    else
                    {
                        // The saved dash keeps absolute lengths, while the pen gets the same
                        // lengths divided by the line width.
                        List<float> dash = new List<float>();
                        DashStyle dashStyle = new DashStyle();
                        foreach (double value in squareArgs.LineDash.Dashes)
                        {
                            dash.Add((float)value);
                            dashStyle.Dashes.Add(value / annotCore.LineWidth);
                        }
                        DrawPen.DashStyle = dashStyle;
                        DrawPen.DashCap = PenLineCap.Flat;
                        if (squareArgs.IsNeedSave)
                        {
                            annotCore.SetBorderStyle(C_BORDER_STYLE.BS_DASHDED, dash.ToArray());
                        }
                    }
                }
            }
            if (squareArgs.ChangedAttribList.Contains(AnnotAttrib.NoteText) && squareArgs.IsNeedSave == true && squareArgs.Content != null)
            {
                AnnotCore.SetContent(squareArgs.Content);
            }
            if (squareArgs.ChangedAttribList.Contains(AnnotAttrib.Locked))
            {
                AnnotLocked = squareArgs.Locked;
                annotCore.SetIsLocked(squareArgs.Locked);
            }
            if (squareArgs.ChangedAttribList.Contains(AnnotAttrib.Author))
            {
                AnnotCore.SetAuthor(squareArgs.Author);
            }
            // After saving, UpdateAp is called and the modification date is set to the current PDF
            // time.
            if (squareArgs.IsNeedSave)
            {
                annotCore.UpdateAp();
                AnnotCore.SetModifyDate(Helpers.GetCurrentPdfTime());
            }
            if (squareArgs.IsNeedDraw)
            {
                // Draw writes through DrawContext, which exists only between OpenDraw and
                // CloseDraw, so these three calls must run in this order.
                OpenDraw();
                Draw();
                CloseDraw();
            }
        }
        internal override Dictionary<AnnotAttrib, object> GetAnnotAttrib()
        {
            // A snapshot keyed by attribute. Thickness, dash, transparency, note text, lock and
            // author come from the annotation, while both colors come from the current brushes.
            Dictionary<AnnotAttrib, object> AnnotAttr = new Dictionary<AnnotAttrib, object>();
            CPDFSquareAnnotation annotCore = AnnotCore as CPDFSquareAnnotation;
            DashStyle dashStyle = new DashStyle();
            if (annotCore.Dash != null && annotCore.Dash.Length > 0)
            {
                foreach (float value in annotCore.Dash)
                {
                    dashStyle.Dashes.Add(value);
                }
            }
            AnnotAttr[AnnotAttrib.LineStyle] = dashStyle;
            AnnotAttr[AnnotAttrib.Thickness] = annotCore.LineWidth;
            AnnotAttr[AnnotAttrib.FillColor] = FillBrush.Color;
            AnnotAttr[AnnotAttrib.Color] = (DrawPen.Brush as System.Windows.Media.SolidColorBrush).Color;
            AnnotAttr[AnnotAttrib.Transparency] = annotCore.Transparency / 255.0;
            AnnotAttr[AnnotAttrib.NoteText] = annotCore.GetContent();
            AnnotAttr[AnnotAttrib.Locked] = annotCore.GetIsLocked();
            AnnotAttr[AnnotAttrib.Author] = AnnotCore.GetAuthor();
            return AnnotAttr;
        }
    }
}
