/*
 * Wraps a PDF circle annotation as a drawable visual by turning its stored line colour, width,
 * fill, opacity and dash pattern into a WPF pen and brush. The constructor builds these once, and
 * DrawRaw paints them into the page rectangle. ArrangeZoom rescales the pen from the unzoomed
 * width kept in PenThickness. GetAnnotEventArgs and GetAnnotAttrib read the current state back
 * out. UpdateAnnotInternal applies only the attributes an edit marks as changed, writes them back
 * when saving is requested, rebuilds the appearance and can repaint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GalleFen.PDFAnnotation;
using MiveVo.AnnotEvent;
using MiveVo.PdfViewer;

namespace MiveVo
{
    class CircleAnnotVisual : AnnotVisualRect
    {
        /// <summary>
        /// Line width before zoom. ArrangeZoom multiplies it by the zoom, so it has to follow every
        /// width change, as UpdateAnnotInternal does.
        /// </summary>
        double PenThickness;
        public CircleAnnotVisual(CPDFAnnotation AnnotCore, int AnnotIndex) :
            base(AnnotCore, AnnotIndex)
        {
            var circleAnnot = AnnotCore as CPDFCircleAnnotation;
            DrawPen = new Pen(new SolidColorBrush(Color.FromRgb(circleAnnot.LineColor[0],
                circleAnnot.LineColor[1], circleAnnot.LineColor[2])), circleAnnot.LineWidth);
            PenThickness = circleAnnot.LineWidth;
            if (circleAnnot.HasBgColor)
                FillBrush = new SolidColorBrush(Color.FromRgb(circleAnnot.BgColor[0],
                    circleAnnot.BgColor[1], circleAnnot.BgColor[2]));
            else
                FillBrush = new SolidColorBrush(Colors.Transparent);

            // Transparency is stored as a byte from 0 to 255 and becomes a WPF opacity from 0 to
            // 1, so 204 gives 0.8.
            DrawPen.Brush.Opacity = circleAnnot.Transparency/255.0;
            FillBrush.Opacity = circleAnnot.Transparency/255.0;

            // The width check keeps the division below from dividing by zero.
            if (null != circleAnnot.Dash && circleAnnot.Dash.Length > 0 && circleAnnot.LineWidth > 0)
            {
                DashStyle style = new DashStyle();
                foreach (float dashlen in circleAnnot.Dash)
                {
                    // WPF dash lengths are multiples of the pen thickness, so PDF dash lengths are
                    // divided by the line width: dashes 6 and 3 at width 3 become 2 and 1.
                    style.Dashes.Add(dashlen / circleAnnot.LineWidth);
                }
                DrawPen.DashStyle = style;
                // Flat caps keep each dash at its stated length instead of extending it by a cap.
                DrawPen.DashCap = PenLineCap.Flat;
            }

        }

        protected override void DrawRaw()
        {
            var penThick = DrawPen.Thickness;
            // PaintRect is scaled by 96/Dpi so the drawing context receives device-independent
            // units.
            var rect = Helpers.GetDpiUnrelatedRect(PaintRect);
            var centerX = rect.Left + rect.Width / 2;
            var centerY = rect.Top + rect.Height / 2;
            // The radii shrink by half the pen width because a stroke is centred on its outline. A
            // width of 100 with pen 10 gives radius 45, and the stroke then covers 40 to 50 from
            // the centre, inside the rectangle.
            var radiusX = rect.Width / 2 - penThick/2;
            var radiusY = rect.Height / 2 - penThick / 2;
            if(radiusX>0&&radiusY>0)
            {
                DrawContext?.DrawEllipse(null, DrawPen, new Point(centerX, centerY), radiusX,radiusY);
                // The fill is a separate ellipse inset by a whole pen width, 40 in the example
                // above, so it sits just inside the stroke. The int cast skips it unless at least
                // one whole unit remains.
                if ((int)(rect.Width / 2 - penThick) > 0 && (int)(rect.Height / 2 - penThick) > 0)
                    DrawContext?.DrawEllipse(FillBrush, null, new Point(centerX, centerY), rect.Width / 2 - penThick, rect.Height / 2 - penThick);
            }
            else
            {
                // When the rectangle is too small for the stroke, the whole ellipse is filled with
                // the pen's brush so the shape still shows.
                DrawContext?.DrawEllipse(DrawPen.Brush, null, new Point(centerX, centerY), rect.Width / 2, rect.Height / 2);
            }
            
        }
        public override void ArrangeZoom(double CurrentZoom)
        {
            base.ArrangeZoom(CurrentZoom);
            // Thickness is rounded up to a whole number: width 1.5 at zoom 1.5 gives 2.25, which
            // is drawn as 3.
            DrawPen.Thickness = (int)Math.Ceiling(PenThickness * CurrentZoom);
        }

        /// <summary>
        /// Describes this annotation to event handlers. Dash values are copied unscaled from the
        /// annotation, unlike the pen's dashes, and transparency is given from 0 to 1.
        /// </summary>
        public override AnnotHandlerEventArgs GetAnnotEventArgs()
        {
            var args = new CircleAnnotArgs();
            var circle = AnnotCore as CPDFCircleAnnotation;
            // The cast holds because every pen brush this class sets is a SolidColorBrush.
            args.LineColor = (DrawPen.Brush as SolidColorBrush).Color;
            args.BgColor = FillBrush.Color;
            args.LineWidth = circle.LineWidth;
            args.Transparency = circle.Transparency/255.0;
            DashStyle dashStyle = new DashStyle();
            if (null != circle.Dash && circle.Dash.Length > 0)
            {
                foreach (var dash in circle.Dash)
                {
                    dashStyle.Dashes.Add(dash);
                }
            }
            args.LineDash = dashStyle;
            args.AnnotVisual = this;
            args.ClientRect = ClientRect;
            args.AnnotIndex = AnnotIndex;
            args.PageIndex = PageIndex;
            args.CreateTime = circle.GetCreationDate();
            args.UpdateTime = circle.GetModifyDate();
            args.Author = circle.GetAuthor();
            args.Content = circle.GetContent();
            args.Locked = circle.GetIsLocked();
            return args;
        }

        /// <summary>
        /// Handles only the attributes named in ChangedAttribList. The pen and brush change at
        /// once, but the annotation is written only when IsNeedSave is set, except for the lock
        /// flag and author, which are written either way. After any edit, the appearance is
        /// regenerated and the modification date is stamped.
        /// </summary>
        internal override void UpdateAnnotInternal(AnnotHandlerEventArgs args)
        {
            var circleAnnot = AnnotCore as CPDFCircleAnnotation;
            var circleArgs = args as CircleAnnotArgs;
            if(circleArgs.ChangedAttribList.Contains(AnnotAttrib.Thickness))
            {
                DrawPen.Thickness = (int)Math.Ceiling(circleArgs.LineWidth * CurrentZoom);
                PenThickness = circleArgs.LineWidth;
                if(args.IsNeedSave)
                    circleAnnot.SetLineWidth((float)circleArgs.LineWidth);
                // Dashes are rescaled against the annotation's stored width, since a new thickness
                // changes what each pen-relative dash length means.
                if(null != circleArgs.LineDash && circleArgs.LineDash.Dashes.Count>0)
                {
                    DashStyle style = new DashStyle();
                    foreach (var dash in circleArgs.LineDash.Dashes)
                    {
                        style.Dashes.Add(dash/circleAnnot.LineWidth);
                    }
                    DrawPen.DashStyle = style;
                    DrawPen.DashCap = PenLineCap.Flat;
                }
            }
            if(circleArgs.ChangedAttribList.Contains(AnnotAttrib.Color))
            {
                DrawPen.Brush = new SolidColorBrush(circleArgs.LineColor.GetRGBColor());
                // A new brush starts fully opaque, so the transparency is applied again here.
                DrawPen.Brush.Opacity = circleArgs.Transparency;
                if(args.IsNeedSave)
                {
                    byte[] color = { circleArgs.LineColor.R, circleArgs.LineColor.G, circleArgs.LineColor.B };
                    circleAnnot.SetLineColor(color);
                }
            }
            if(circleArgs.ChangedAttribList.Contains(AnnotAttrib.Transparency))
            {
                DrawPen.Brush.Opacity = circleArgs.Transparency;
                FillBrush.Opacity = circleArgs.Transparency;
                if(args.IsNeedSave)
                {
                    // Opacity is turned back into a byte: 0.5 gives 127.5, which Math.Round takes
                    // to the even value 128.
                    var transparency = (byte)Math.Round(circleArgs.Transparency * 255);
                    circleAnnot.SetTransparency(transparency);
                }
            }
            if(circleArgs.ChangedAttribList.Contains(AnnotAttrib.FillColor))
            {
                if (circleArgs.HasBgColor)
                {
                    FillBrush.Color = circleArgs.BgColor.GetRGBColor();
                    FillBrush.Opacity = circleArgs.Transparency;
                    if (args.IsNeedSave)
                    {
                        byte[] bgColor = { circleArgs.BgColor.R, circleArgs.BgColor.G, circleArgs.BgColor.B };
                        circleAnnot.SetBgColor(bgColor);
                    }
                }
                else
                {
                    // A transparent brush replaces the old one, and when saving, the annotation's
                    // background entry is removed.
                    FillBrush = new SolidColorBrush(Colors.Transparent);
                    if (args.IsNeedSave)
                        circleAnnot.ClearBgColor();
                }
            }
            if(circleArgs.ChangedAttribList.Contains(AnnotAttrib.LineStyle))
            {
                if(null != circleArgs.LineDash)
                {
                    // An empty dash list means a solid border, which is saved with an empty dash
                    // array.
                    if (circleArgs.LineDash.Dashes.Count == 0)
                    {
                        if(args.IsNeedSave)
                        circleAnnot.SetBorderStyle(C_BORDER_STYLE.BS_SOLID, new float[0]);
                        DashStyle dashStyle = new DashStyle();

                        DrawPen.DashStyle = dashStyle;
                        DrawPen.DashCap = PenLineCap.Flat;
                    }
                    else
                    {
                        List<float> dashList = new List<float>();
                        DashStyle dashStyle = new DashStyle();
                        foreach (var dash in circleArgs.LineDash.Dashes)
                        {
                            // The annotation keeps the raw lengths, while the pen gets them
                            // divided by the line width.
                            dashList.Add((float)dash);
                            dashStyle.Dashes.Add(dash/circleAnnot.LineWidth);
                        }

                        DrawPen.DashStyle = dashStyle;
                        DrawPen.DashCap = PenLineCap.Flat;
                        if(args.IsNeedSave)
                            circleAnnot.SetBorderStyle(C_BORDER_STYLE.BS_DASHDED, dashList.ToArray());
                    }
                }
            }
            if(circleArgs.ChangedAttribList.Contains(AnnotAttrib.NoteText))
            {
                if(args.IsNeedSave)
                {
                    if (null != circleArgs.Content)
                        AnnotCore.SetContent(circleArgs.Content);
                }
            }
            if (circleArgs.ChangedAttribList.Contains(AnnotAttrib.Locked))
            {
                AnnotLocked = circleArgs.Locked;
                circleAnnot.SetIsLocked(circleArgs.Locked);
            }
            if (circleArgs.ChangedAttribList.Contains(AnnotAttrib.Author))
            {
                AnnotCore.SetAuthor(circleArgs.Author);
            }
            circleAnnot.UpdateAp();
            AnnotCore.SetModifyDate(Helpers.GetCurrentPdfTime());
            if (args.IsNeedDraw)
            {
                OpenDraw();
                Draw();
                CloseDraw();
            }
        }

        /// <summary>
        /// Snapshot keyed by AnnotAttrib: the dash pattern as an unscaled DashStyle, the width as
        /// the stored float, the colours as WPF Color, the transparency from 0 to 1, and the note
        /// text, lock flag and author.
        /// </summary>
        internal override Dictionary<AnnotAttrib, object> GetAnnotAttrib()
        {
            Dictionary<AnnotAttrib, object> attribDict = new Dictionary<AnnotAttrib, object>();
            var circleAnnot = AnnotCore as CPDFCircleAnnotation;
            DashStyle dashStyle = new DashStyle();
            if (null != circleAnnot.Dash && circleAnnot.Dash.Length > 0)
            {
                foreach (var dash in circleAnnot.Dash)
                {
                    dashStyle.Dashes.Add(dash);
                }
            }
            attribDict[AnnotAttrib.LineStyle] = dashStyle;
            attribDict[AnnotAttrib.Thickness] = circleAnnot.LineWidth;
            attribDict[AnnotAttrib.FillColor] = FillBrush.Color;
            attribDict[AnnotAttrib.Color] = (DrawPen.Brush as SolidColorBrush).Color;
            attribDict[AnnotAttrib.Transparency] = circleAnnot.Transparency / 255.0;
            attribDict[AnnotAttrib.NoteText] = circleAnnot.GetContent();
            attribDict[AnnotAttrib.Locked] = circleAnnot.GetIsLocked();
            attribDict[AnnotAttrib.Author] = circleAnnot.GetAuthor();
            return attribDict;
        }
    }
}
