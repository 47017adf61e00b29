/*
 * Previews a straight line, with optional arrowheads, while the user drags on a page, and then
 * writes it into the document as a line annotation. The constructor turns the LineAnnotArgs into a
 * WPF pen and fill brush. DrawRaw renders the preview between StartPoint and CurrentPoint in view
 * coordinates. ProcessSave converts those view points into page coordinates in LineStartPoint and
 * LineEndPoint and then calls SaveInternal, which creates the annotation through the library and
 * keeps the args with their page and annotation index in CreatedArgs. GetAnnotEventArgs returns
 * null until a save has succeeded, and holding Shift moves the end point through CalcAnglePoint
 * both in the preview and at save.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using GalleFen.Import;
using MiveVo.AnnotEvent;
using static MiveVo.PdfViewer.MeasureSetting;
using GalleFen.PDFAnnotation;
using GalleFen;

namespace MiveVo
{
    /// <summary>
    /// Line
    /// </summary>
    internal class LineCreate : Tool
    {
        /// <summary>
        /// pen handle
        /// </summary>
        public Pen DrawPen;

        /// <summary>
        /// Pen thickness
        /// </summary>
        private double PenThickness;

        /// <summary>
        /// Initial coordinate point
        /// </summary>
        public Point LineStartPoint;

        /// <summary>
        /// End coordinate
        /// </summary>
        public Point LineEndPoint;

        /// <summary>
        /// Line event parameters
        /// </summary>
        private LineAnnotArgs lineArgs;

        /// <summary>
        /// line arrow
        /// </summary>
        protected double DrawArrowSize;

        /// <summary>
        /// filled color
        /// </summary>
        public SolidColorBrush FillBrush;

        /// <summary>
        /// line create construct
        /// </summary>
        /// <param name="Args">The parameters of the line creation</param>
        public LineCreate(AnnotHandlerEventArgs Args) : base(Args)
        {
            // Every later member reads its line-specific settings (width, dash, arrow types,
            // colors) from lineArgs.
            lineArgs = Args as LineAnnotArgs;
            // Transparency is a 0–1 fraction folded into the alpha of the line color; the cast
            // truncates, so 0.5 gives 127.5, stored as 127.
            lineArgs.LineColor.A = (byte)(lineArgs.Transparency * 255);
            PenThickness = lineArgs.LineWidth;
            DrawPen = new Pen(new SolidColorBrush(lineArgs.LineColor), PenThickness);
            // Base arrow length of 12 at zoom 1, scaled by the zoom in effect when the tool is
            // built.
            DrawArrowSize = 12 * ZoomFactor;

            // Only exactly two points are taken as an existing line; any other count leaves both
            // points at (0,0) until ProcessSave sets them.
            if (lineArgs.LinePoints.Count == 2)
            {
                LineStartPoint = lineArgs.LinePoints[0];
                LineEndPoint = lineArgs.LinePoints[1];
            }

            //The dot style of the line
            if (lineArgs.LineDash != null && lineArgs.LineDash.Dashes.Count > 0)
            {
                DashStyle dashStyle = new DashStyle();
                foreach (var dash in lineArgs.LineDash.Dashes)
                {
                    // WPF dash lengths are multiples of the pen thickness, so absolute lengths are
                    // divided by the line width; a dash of 6 at width 2 becomes 3.
                    dashStyle.Dashes.Add(dash / lineArgs.LineWidth);
                }
                DrawPen.DashStyle = dashStyle;
                // Flat dash caps keep each dash at exactly its set length instead of extending it
                // by the cap.
                DrawPen.DashCap = PenLineCap.Flat;
            }

            // The fill brush only paints the arrowheads; without a background color they get a
            // transparent fill, so only their outlines show.
            if (lineArgs.HasBgColor)
            {
                lineArgs.BgColor.A = (byte)(lineArgs.Transparency * 255);
                FillBrush = new SolidColorBrush(lineArgs.BgColor);
            }
            else
            {
                FillBrush = new SolidColorBrush(Colors.Transparent);
            }
        }

        /// <summary>
        /// calculation frame
        /// </summary>
        protected override void CalcVisualBound()
        {
            // Clamps CurrentPoint into the page rectangle in DPI-independent units, so the line
            // cannot end off the page; with a page left edge of 100, an X of 80 becomes 100.
            var paintRect = Helpers.GetDpiUnrelatedRect(PageBound);
            if (CurrentPoint.X < paintRect.Left)
                CurrentPoint.X = paintRect.Left;
            if (CurrentPoint.X > paintRect.Right)
                CurrentPoint.X = paintRect.Right;
            if (CurrentPoint.Y < paintRect.Top)
                CurrentPoint.Y = paintRect.Top;
            if (CurrentPoint.Y > paintRect.Bottom)
                CurrentPoint.Y = paintRect.Bottom;
        }

        /// <summary>
        /// Original drawing function of line
        /// </summary>
        protected override void DrawRaw()
        {
            // With Shift held, CalcAnglePoint recomputes the end point from the start point and
            // the page rectangle, and the preview shows that adjusted point.
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                CurrentPoint = PdfViewer.MeasureSetting.CalcAnglePoint(CurrentPoint, StartPoint, Helpers.GetDpiUnrelatedRect(PageBound));
            DrawNormalLine();
        }

        /// <summary>
        /// Draw normal line
        /// </summary>
        private void DrawNormalLine()
        {
            // Thickness is rebuilt on each draw from the unzoomed PenThickness, so zoom changes
            // apply without compounding across draws.
            DrawPen.Thickness = PenThickness * ZoomFactor;

            // The arrow is at least three times the stroke width, so heads stay visible on thick
            // lines; at thickness 6 the length is max(18, DrawArrowSize * ZoomFactor), truncated
            // to a whole number by the uint cast.
            ArrowHelper arrow = new ArrowHelper
            {
                LineStart = StartPoint,
                LineEnd = CurrentPoint,
                ArrowLength = (uint)Math.Max(DrawPen.Thickness * 3, DrawArrowSize * ZoomFactor),
                StartSharp = lineArgs.HeadLineType,
                EndSharp = lineArgs.TailLineType,
            };
            arrow.BuildArrowBody();

            // The body is stroked with no fill, while the heads are both stroked and filled; when
            // no drawing context is open, `?.` skips the call.
            DrawContext?.DrawGeometry(null, DrawPen, arrow.Body);
            // Each head is drawn only when BuildArrowBody produced a geometry for it.
            if (arrow.StartArrow != null)
            {
                DrawContext?.DrawGeometry(FillBrush, DrawPen, arrow.StartArrow);
            }
            if (arrow.EndArrow != null)
            {
                DrawContext?.DrawGeometry(FillBrush, DrawPen, arrow.EndArrow);
            }
        }

        /// <summary>
        /// Saves the line. When pressing Shift, the end point is snapped to an angle first.
        /// </summary>
        public override bool ProcessSave()
        {
            // The same Shift adjustment as the preview, so the saved line matches what was last
            // shown.
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                CurrentPoint = PdfViewer.MeasureSetting.CalcAnglePoint(CurrentPoint, StartPoint, Helpers.GetDpiUnrelatedRect(PageBound));
            }
            // Clamping runs after the angle adjustment so the adjusted point is also kept on the
            // page.
            CalcVisualBound();
            // A squared distance over 25 means the drag must be longer than 5 view units; a plain
            // click returns false and creates nothing.
            if (Math.Pow(CurrentPoint.X - StartPoint.X, 2) + Math.Pow(CurrentPoint.Y - StartPoint.Y, 2) > 25)
            {
                // View to page: the DPI-related coordinate minus the page's top-left, divided by
                // the zoom, plus the crop offset; for example X 250, PageBound.Left 50, zoom 2 and
                // CropLeft 0 give 100.
                LineStartPoint = new Point((Helpers.GetDpiRelatedNum(StartPoint.X) - PageBound.Left) / ZoomFactor + CropLeft, (Helpers.GetDpiRelatedNum(StartPoint.Y) - PageBound.Top) / ZoomFactor + CropTop);
                LineEndPoint = new Point((Helpers.GetDpiRelatedNum(CurrentPoint.X) - PageBound.Left) / ZoomFactor + CropLeft, (Helpers.GetDpiRelatedNum(CurrentPoint.Y) - PageBound.Top) / ZoomFactor + CropTop);
                return SaveInternal();
            }
            return false;
        }

        /// <summary>
        /// The drawing of the line is completed by calling the lib api
        /// </summary>
        internal override bool SaveInternal()
        {
            try
            {
                // A second length check in page units: the squared length must exceed 2, that is,
                // the line must be longer than about 1.41 units.
                if (Math.Pow(LineEndPoint.X - LineStartPoint.X, 2) + Math.Pow(LineEndPoint.Y - LineStartPoint.Y, 2) > 2)
                {
                    var page = Document.PageAtIndex(PageIndex, true);
                    var line = page.CreateAnnot(C_ANNOTATION_TYPE.C_ANNOTATION_LINE) as CPDFLineAnnotation;
                    if (line == null)
                        return false;

                    var lineSubject = AnnotArgs as LineAnnotArgs;

                    // Both points are multiplied by InvertScaleFactor before they reach the
                    // library, and the same scaled points feed the bounding rectangle.
                    Point ps = new Point(LineStartPoint.X * Helpers.InvertScaleFactor, LineStartPoint.Y * Helpers.InvertScaleFactor);
                    Point pe = new Point(LineEndPoint.X * Helpers.InvertScaleFactor, LineEndPoint.Y * Helpers.InvertScaleFactor);
                    // Building a Rect from two points orders the corners, so Left <= Right and Top
                    // <= Bottom whichever way the user dragged.
                    Rect pRect = new Rect(ps, pe);
                    //Line properties are set in the control layer, and saves are made only when save is detected.
                    line.SetLineType(lineSubject.HeadLineType, lineSubject.TailLineType);
                    // Only RGB is passed to the library; opacity goes separately through
                    // SetTransparency.
                    byte[] lineColorComponents = new byte[3] { lineSubject.LineColor.R, lineSubject.LineColor.G, lineSubject.LineColor.B };
                    line.SetLineColor(lineColorComponents);
                    if (lineSubject.HasBgColor)
                    {
                        byte[] fillColorComponents = new byte[3] { lineSubject.BgColor.R, lineSubject.BgColor.G, lineSubject.BgColor.B };
                        line.SetBgColor(fillColorComponents);
                    }
                    else
                    {
                        line.ClearBgColor();
                    }

                    // Rounded here, so a transparency of 0.5 gives 128.
                    byte transparency = (byte)System.Math.Round(lineSubject.Transparency * 255);
                    line.SetTransparency(transparency);

                    // The stored width is the unzoomed PenThickness, not the zoomed preview
                    // thickness.
                    line.SetLineWidth((float)PenThickness);
                    line.SetLinePoints(new CPoint((float)ps.X, (float)ps.Y), new CPoint((float)pe.X, (float)pe.Y));
                    // This CRect is built as Left, Bottom, Right, Top, where Bottom is the larger
                    // Y of the ordered rectangle.
                    line.SetRect(new CRect((float)pRect.Left, (float)pRect.Bottom, (float)pRect.Right, (float)pRect.Top));

                    //The dot style of the line
                    if (lineSubject.LineDash != null)
                    {
                        if (lineSubject.LineDash.Dashes.Count == 0)
                        {
                            line.SetBorderStyle(C_BORDER_STYLE.BS_SOLID, new float[0]);
                        }
                        else
                        {
                            List<float> dashList = new List<float>();
                            foreach (var dash in lineSubject.LineDash.Dashes)
                            {
                                dashList.Add((float)dash);
                            }

                            line.SetBorderStyle(C_BORDER_STYLE.BS_DASHDED, dashList.ToArray());
                        }
                    }

                    line.SetCreationDate(Helpers.GetCurrentPdfTime());

                    // Author and content are written only when they are non-empty.
                    if (AnnotArgs.Author != null && AnnotArgs.Author != string.Empty)
                    {
                        line.SetAuthor(AnnotArgs.Author);
                    }

                    if (lineSubject.Content != null && lineSubject.Content != string.Empty)
                    {
                        line.SetContent(lineSubject.Content);
                    }

                    // The lock state is written only when it differs from what the new annotation
                    // reports.
                    if (line.GetIsLocked() != lineSubject.Locked)
                    {
                        line.SetIsLocked(lineSubject.Locked);
                    }

                    // The appearance is regenerated after every property has been set, and the
                    // annotation is released after that.
                    line.UpdateAp();
                    line.ReleaseAnnot();
                    lineSubject.PageIndex = PageIndex;
                    // The new annotation's index is taken as the page's annotation count minus
                    // one, and GetAnnotEventArgs reports that index.
                    lineSubject.AnnotIndex = page.GetAnnotCount() - 1;
                    AnnotIndex = lineSubject.AnnotIndex;
                    CreatedArgs = lineSubject;
                    return true;
                }
            }
            catch (Exception)
            {
            }
            // Reached when the line is too short, when creation returns null, or when any step
            // throws.
            return false;
        }


        /// <summary>
        /// Get the event parameters of the line after it is created successfully
        /// </summary>
        public override object GetAnnotEventArgs()
        {
            // Builds a new args object instead of returning CreatedArgs; CloneCurrentValue gives
            // the dash style its own copy.
            LineAnnotArgs p = new LineAnnotArgs();
            if (CreatedArgs != null)
            {
                LineAnnotArgs subj = CreatedArgs as LineAnnotArgs;
                p.LineColor = subj.LineColor;
                p.BgColor = subj.BgColor;
                p.LineWidth = subj.LineWidth;
                p.Transparency = subj.Transparency;
                p.LineDash = subj.LineDash?.CloneCurrentValue();
                p.ClientRect = ClientRect;
                p.AnnotIndex = AnnotIndex;
                p.PageIndex = PageIndex;
                p.HeadLineType = subj.HeadLineType;
                p.TailLineType = subj.TailLineType;
                // These are the page-space points set in ProcessSave, not view points.
                p.LinePoints.Add(LineStartPoint);
                p.LinePoints.Add(LineEndPoint);
                p.Author = subj.Author;
                p.Content = subj.Content;
                p.Locked = subj.Locked;
                return p;
            }
            // Null tells the caller that no line has been saved yet.
            return null;
        }
    }
}
