/*
 * Lets the user click out a polyline on a page, previews it with labels for the segment length and
 * the running total, and stores it as a polyline annotation with a perimeter measure. The
 * constructor turns the arguments into a pen and a text brush. Created seeds the point list with
 * the start point, SaveClickPoint appends clicked vertices, and DrawRaw repaints the committed
 * vertices plus a rubber-band segment to the cursor on each call. ProcessSave hands the points to
 * SaveInternal, which converts them to page coordinates and writes the annotation. Holding Shift
 * snaps points through MeasureSetting.CalcAnglePoint, both in the preview and on click.
 */
using GalleFen.Import;
using GalleFen.Measure;
using GalleFen.PDFAnnotation;
using GalleFen.PDFPage;
using MiveVo.AnnotEvent;
using MiveVo.PdfViewer;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace MiveVo.AnnotEdit
{
    /// <summary>
    /// Committed vertices are kept in DrawPoints in screen units. The cursor position enters that
    /// list only through Created or SaveClickPoint, never through drawing.
    /// </summary>
    internal class PolyLineMeasureCreate : MiveVo.Tool
    {
        internal PolyLineMeasureArgs MeasureArgs { get; set; }

        internal Pen DrawPen { set; get; }

        internal PointCollection DrawPoints { set; get; }

        internal SolidColorBrush TextBrush { get; set; }

        /// <summary>
        /// Gap in screen units between the segment label and the segment end. The gap between the
        /// segment label and the total label is twice this.
        /// </summary>
        internal double TextPadding { get; set; } = 10;


        public PolyLineMeasureCreate(AnnotHandlerEventArgs Args)
        : base(Args)
        {
            // Args must be a PolyLineMeasureArgs, because its members are read right after the
            // cast.
            MeasureArgs = Args as PolyLineMeasureArgs;

            // Color is a value type, so changing A on this copy leaves MeasureArgs.LineColor
            // untouched.
            var c = MeasureArgs.LineColor;
            // Transparency up to 1 is a fraction scaled to 0 to 255, so 0.5 gives alpha 127 after
            // the byte cast truncates 127.5. Larger values are used as the alpha byte directly.
            if (MeasureArgs.Transparency <= 1)
            {
                c.A = (byte)(MeasureArgs.Transparency * 255);
            }
            else
            {
                c.A = (byte)MeasureArgs.Transparency;
            }

            TextBrush = new SolidColorBrush(MeasureArgs.FontColor);
            DrawPen = new Pen(new SolidColorBrush(c), MeasureArgs.LineWidth);
            // A null or empty dash list keeps the pen solid.
            if (MeasureArgs.LineDash != null && MeasureArgs.LineDash.Dashes.Count > 0)
            {
                DashStyle drawLineDash = new DashStyle();
                foreach (var item in MeasureArgs.LineDash.Dashes)
                {
                    // WPF dash lengths are multiples of the pen thickness, so dividing by the
                    // width keeps the stored lengths absolute: dash 6 at width 2 becomes 3, which
                    // is drawn 6 units long.
                    drawLineDash.Dashes.Add(item / MeasureArgs.LineWidth);
                }
                DrawPen.DashStyle = drawLineDash;
                DrawPen.DashCap = PenLineCap.Flat;
            }

            // Starts empty; Created adds the first vertex.
            DrawPoints = new PointCollection();
        }

        protected override void DrawRaw()
        {

            // Page bounds without DPI scaling. Every previewed point is kept inside this
            // rectangle.
            Rect rect = Helpers.GetDpiUnrelatedRect(PageBound);
            //矫正坐标
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                if (DrawPoints.Count > 0)
                {
                    // Snapping writes back into CurrentPoint itself, so the snapped position
                    // outlives this draw, while the clamping below works only on a copy.
                    CurrentPoint = MeasureSetting.CalcAnglePoint(CurrentPoint, DrawPoints[DrawPoints.Count - 1], rect);
                }
            }

            // Clamp a copy of the cursor to the page so the rubber-band segment cannot leave the
            // page.
            Point tempCurrentPoint = CurrentPoint;
            tempCurrentPoint.X = Math.Max(rect.Left, tempCurrentPoint.X);
            tempCurrentPoint.X = Math.Min(rect.Right, tempCurrentPoint.X);
            tempCurrentPoint.Y = Math.Max(rect.Top, tempCurrentPoint.Y);
            tempCurrentPoint.Y = Math.Min(rect.Bottom, tempCurrentPoint.Y);

            // Nothing is drawn before Created has added the first vertex.
            if (DrawPoints.Count > 0)
            {
                PathGeometry pathGeometry = new PathGeometry();
                PathFigure pathFigure = new PathFigure();
                pathFigure.StartPoint = DrawPoints[0];

                PolyLineSegment polyLineSegment = new PolyLineSegment();
                for (int i = 1; i < DrawPoints.Count; i++)
                {
                    polyLineSegment.Points.Add(DrawPoints[i]);
                }
                // The last segment always runs to the cursor, so a single committed point already
                // yields one rubber-band segment.
                polyLineSegment.Points.Add(tempCurrentPoint);

                if (polyLineSegment.Points.Count > 0)
                {
                    pathFigure.Segments.Add(polyLineSegment);
                }

                if (pathFigure.Segments.Count > 0)
                {
                    pathGeometry.Figures.Add(pathFigure);
                }

                // Running total: each committed segment converted by
                // MeasureSetting.GetMeasureLength at the current zoom, summed, then the live
                // segment added.
                double allLineLen = 0;
                if (DrawPoints.Count > 1)
                {
                    for (int i = 0; i < DrawPoints.Count - 1; i++)
                    {
                        allLineLen += MeasureSetting.GetMeasureLength(DrawPoints[i], DrawPoints[i + 1], ZoomFactor);
                    }
                }

                var curLen = MeasureSetting.GetMeasureLength(DrawPoints[DrawPoints.Count - 1], tempCurrentPoint, ZoomFactor);
                allLineLen += curLen;

                DrawContext?.DrawGeometry(null, DrawPen, pathGeometry);

                // The labels are laid out horizontally and then rotated around the last vertex
                // onto the live segment.
                var prePoint = DrawPoints[DrawPoints.Count - 1];
                var preVector = tempCurrentPoint - prePoint;
                FormattedText ft = new FormattedText($"{MeasureSetting.GetPrecisionData(curLen)} {MeasureSetting.RulerTranslateUnit}"
                    , CultureInfo.GetCultureInfo("en-us")
                    , FlowDirection.LeftToRight
                    , new Typeface("YaHei")
                    , 16
                    , TextBrush);
                FormattedText ftall = new FormattedText($"{MeasureSetting.GetPrecisionData(allLineLen)} {MeasureSetting.RulerTranslateUnit}"
                    , CultureInfo.GetCultureInfo("en-us")
                    , FlowDirection.LeftToRight
                    , new Typeface("YaHei")
                    , 16
                    , TextBrush);
                // Labels are drawn only when the live segment is longer than the segment label
                // plus padding; shorter segments show no text.
                if (preVector.Length > ft.Width + TextPadding)
                {
                    if (tempCurrentPoint.X >= prePoint.X)
                    {
                        // newPoint1 is the segment end swung onto the horizontal through prePoint.
                        // The signed angle from the segment to that horizontal, negated, rotates
                        // horizontal text onto the segment.
                        var newPoint1 = new Point(prePoint.X + preVector.Length, prePoint.Y);
                        // The segment label ends TextPadding before the segment end and sits one
                        // text height above the line.
                        var textRoot = new Point(newPoint1.X - ft.Width - TextPadding, newPoint1.Y - ft.Height);

                        var beVector = newPoint1 - prePoint;
                        RotateTransform rotateTransform = new RotateTransform();
                        rotateTransform.CenterX = prePoint.X;
                        rotateTransform.CenterY = prePoint.Y;
                        var angle = Vector.AngleBetween(preVector, beVector);
                        rotateTransform.Angle = -angle;
                        DrawContext?.PushTransform(rotateTransform);
                        DrawContext?.DrawText(ft, textRoot);
                        // The total is shown only when committed segments add length beyond the
                        // live segment.
                        if (allLineLen > curLen)
                        {
                            // The total follows beyond the segment end, two paddings after the
                            // segment label.
                            DrawContext?.DrawText(ftall, new Point(textRoot.X + ft.Width + TextPadding * 2, textRoot.Y));
                        }
                        DrawContext.Pop();
                    }
                    else
                    {
                        // Leftward segments mirror the layout: the reference point lies to the
                        // left, the segment label starts TextPadding in from the far end, and the
                        // total goes further left.
                        var newPoint1 = new Point(prePoint.X - preVector.Length, prePoint.Y);
                        var textRoot = new Point(newPoint1.X + TextPadding, newPoint1.Y - ft.Height);
                        var beVector = newPoint1 - prePoint;
                        RotateTransform rotateTransform = new RotateTransform();
                        rotateTransform.CenterX = prePoint.X;
                        rotateTransform.CenterY = prePoint.Y;
                        var angle = Vector.AngleBetween(preVector, beVector);
                        rotateTransform.Angle = -angle;
                        DrawContext?.PushTransform(rotateTransform);
                        DrawContext?.DrawText(ft, textRoot);
                        if (allLineLen > curLen)
                        {
                            DrawContext?.DrawText(ftall, new Point(textRoot.X - ftall.Width - TextPadding * 2, textRoot.Y));
                        }
                        DrawContext.Pop();
                    }
                }

                MeasureEventArgs measureEventArgs = new MeasureEventArgs();
                // An angle is reported only once a committed segment exists.
                if (DrawPoints.Count < 2)
                {
                    measureEventArgs.Angle = 0;
                }
                else
                {
                    // Both vectors point away from the last vertex, giving the angle at that
                    // vertex. Continuing straight gives 180 and a right-angle turn gives 90; the
                    // result is truncated to an int.
                    var preVectorTemp = (DrawPoints[DrawPoints.Count - 1] - DrawPoints[DrawPoints.Count - 2]);
                    var preVectorTemp1 = (prePoint - tempCurrentPoint);
                    measureEventArgs.Angle = (int)Math.Abs(Vector.AngleBetween(preVectorTemp1, preVectorTemp));
                }
                measureEventArgs.RulerTranslateUnit = MeasureSetting.RulerTranslateUnit;
                measureEventArgs.RulerTranslate = MeasureSetting.RulerTranslate;
                measureEventArgs.RulerBase = MeasureSetting.RulerBase;
                measureEventArgs.RulerBaseUnit = MeasureSetting.RulerBaseUnit;
                measureEventArgs.Precision = MeasureSetting.Precision;
                measureEventArgs.Type = CPDFMeasureType.CPDF_PERIMETER_MEASURE;
                // Distance carries the formatted total with its unit, not the raw number.
                measureEventArgs.Distance = ftall.Text;
                MeasureSetting.InvokeMeasureChangeEvent(this, measureEventArgs);
            }

        }
        /// <summary>
        /// Returns false whatever the state of the points.
        /// </summary>
        public override bool CanSave()
        {
            return false;
        }

        /// <summary>
        /// Seeds the vertex list with the press position so DrawRaw has a first vertex to draw
        /// from.
        /// </summary>
        public override void Created()
        {
            DrawPoints.Add(StartPoint);
        }

        public void SaveClickPoint(Point newPoint)
        {
            // The point is clamped to the page first. With Shift held, the snapped point computed
            // from the unclamped newPoint replaces it.
            Point tempCurrentPoint = newPoint;
            Rect rect = Helpers.GetDpiUnrelatedRect(PageBound);
            tempCurrentPoint.X = Math.Max(rect.Left, tempCurrentPoint.X);
            tempCurrentPoint.X = Math.Min(rect.Right, tempCurrentPoint.X);
            tempCurrentPoint.Y = Math.Max(rect.Top, tempCurrentPoint.Y);
            tempCurrentPoint.Y = Math.Min(rect.Bottom, tempCurrentPoint.Y);
            //矫正坐标
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                if (DrawPoints.Count > 0)
                {
                    tempCurrentPoint = MeasureSetting.CalcAnglePoint(newPoint, DrawPoints[DrawPoints.Count - 1], rect);
                }
            }


            // Exact duplicates are skipped, so two clicks on the same spot add one vertex.
            if (DrawPoints.Contains(tempCurrentPoint) == false)
            {
                DrawPoints.Add(tempCurrentPoint);
            }
        }


        public override bool ProcessSave()
        {
            // An empty vertex list saves nothing.
            if (DrawPoints.Count < 1)
            {
                return false;
            }

            // With Shift held, the most recent vertex is dropped before saving.
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                DrawPoints.RemoveAt(DrawPoints.Count - 1);
            }

            return SaveInternal();
        }

        internal override bool SaveInternal()
        {
            try
            {
                // At least two vertices are needed; with fewer, the page is not touched and the
                // result is false.
                if (DrawPoints.Count > 1)
                {
                    CPDFPage page = Document.PageAtIndex(PageIndex, true);
                    var annot = page.CreateAnnot(C_ANNOTATION_TYPE.C_ANNOTATION_POLYLINE) as CPDFPolylineAnnotation;
                    if (annot == null)
                    {
                        return false;
                    }

                    List<CPoint> points = new List<CPoint>();
                    foreach (var item in DrawPoints)
                    {
                        // Screen to page: undo the DPI scaling, subtract the page's on-screen
                        // offset, divide by the zoom, add the crop offset, then multiply by
                        // InvertScaleFactor. Example: DPI-related X 300, PageBound.Left 100, zoom
                        // 2 and CropLeft 0 give 100 before the final multiplication.
                        var newPoint = new Point((Helpers.GetDpiRelatedNum(item.X) - PageBound.Left) / ZoomFactor + CropLeft, (Helpers.GetDpiRelatedNum(item.Y) - PageBound.Top) / ZoomFactor + CropTop);
                        newPoint = new Point(newPoint.X * Helpers.InvertScaleFactor, newPoint.Y * Helpers.InvertScaleFactor);
                        points.Add(new CPoint((float)newPoint.X, (float)newPoint.Y));
                    }


                    // Bounding box of the converted points, used for the annotation rectangle.
                    var x1 = points.AsEnumerable().Select(x => x.x).Min();
                    var x2 = points.AsEnumerable().Select(x => x.x).Max();
                    var y1 = points.AsEnumerable().Select(x => x.y).Min();
                    var y2 = points.AsEnumerable().Select(x => x.y).Max();

                    var c = new byte[]
                    {
                        MeasureArgs.LineColor.R,
                        MeasureArgs.LineColor.G,
                        MeasureArgs.LineColor.B,
                    };
                    annot.SetLineColor(c);
                    // The byte cast turns 0.5 into 0, so it is rescaled to Math.Round(127.5),
                    // which is 128; 1 becomes 255, and 200 stays 200.
                    var op = (byte)MeasureArgs.Transparency;
                    if (op <= 1)
                    {
                        op = (byte)Math.Round(MeasureArgs.Transparency * 255);
                    }
                    annot.SetTransparency(op);
                    annot.SetLineWidth((float)MeasureArgs.LineWidth);
                    annot.SetPoints(points);
                    // The rectangle is passed as min x, max y, max x, min y.
                    annot.SetRect(new CRect((float)x1, (float)y2, (float)x2, (float)y1));

                    // A null dash list leaves the border style as created. An empty list sets a
                    // solid border, and a non-empty one sets a dashed border with the lengths
                    // unscaled.
                    if (MeasureArgs.LineDash != null)
                    {
                        if (MeasureArgs.LineDash.Dashes.Count == 0)
                        {
                            annot.SetBorderStyle(C_BORDER_STYLE.BS_SOLID, new float[0]);
                        }
                        else
                        {
                            List<float> dashes = new List<float>();
                            foreach (var item in MeasureArgs.LineDash.Dashes)
                            {
                                dashes.Add((float)item);
                            }
                            annot.SetBorderStyle(C_BORDER_STYLE.BS_DASHDED, dashes.ToArray());
                        }
                    }

                    annot.SetCreationDate(Helpers.GetCurrentPdfTime());
                    // Empty author or content is not written.
                    if (MeasureArgs.Author != null && MeasureArgs.Author != "")
                    {
                        annot.SetAuthor(MeasureArgs.Author);
                    }
                    if (MeasureArgs.Content != null && MeasureArgs.Content != "")
                    {
                        annot.SetContent(MeasureArgs.Content);
                    }
                    // The lock state is written only when it differs.
                    if (annot.GetIsLocked() != MeasureArgs.Locked)
                    {
                        annot.SetIsLocked(MeasureArgs.Locked);
                    }

                    // Without a perimeter measure object, the measure setup is skipped and the
                    // polyline is still saved.
                    var m = annot.GetPerimeterMeasure();
                    if (m != null)
                    {

                        CPDFMeasureInfo cPDFMeasureInfo = new CPDFMeasureInfo();
                        cPDFMeasureInfo.Unit = MeasureSetting.RulerBaseUnit;
                        cPDFMeasureInfo.Precision = MeasureSetting.GetMeasureSavePrecision();
                        cPDFMeasureInfo.RulerBase = (float)MeasureSetting.RulerBase;
                        cPDFMeasureInfo.RulerBaseUnit = MeasureSetting.RulerBaseUnit;
                        cPDFMeasureInfo.RulerTranslate = (float)MeasureSetting.RulerTranslate;
                        cPDFMeasureInfo.RulerTranslateUnit = MeasureSetting.RulerTranslateUnit;
                        cPDFMeasureInfo.CaptionType = CPDFCaptionType.CPDF_CAPTION_LENGTH;
                        m.SetMeasureInfo(cPDFMeasureInfo);
                        CTextAttribute arg = new CTextAttribute();
                        var fontColor = new byte[]
                        {
                            MeasureArgs.FontColor.R,
                            MeasureArgs.FontColor.G,
                            MeasureArgs.FontColor.B,
                        };
                        arg.FontColor = fontColor;
                        arg.FontSize = (float)MeasureArgs.FontSize;

                        arg.FontName = CTextAttribute.CFontNameHelper.ObtainFontName(CTextAttribute.CFontNameHelper.GetFontType(MeasureArgs.FontName), MeasureArgs.IsBold, MeasureArgs.IsItalic);
                        m.SetTextAttribute(arg);
                        m.SetMeasureScale(cPDFMeasureInfo.RulerBase, cPDFMeasureInfo.RulerBaseUnit, cPDFMeasureInfo.RulerTranslate, cPDFMeasureInfo.RulerTranslateUnit);
                        m.UpdateAnnotMeasure();
                    }

                    // The appearance is rebuilt after every property is set, and the handle is
                    // released only after that.
                    annot.UpdateAp();

                    annot.ReleaseAnnot();


                    MeasureArgs.PageIndex = PageIndex;
                    // The new annotation is taken to be the last one on the page.
                    MeasureArgs.AnnotIndex = page.GetAnnotCount() - 1;
                    AnnotIndex = MeasureArgs.AnnotIndex;
                    // CreatedArgs receives the arguments with the page and annotation indexes
                    // filled in.
                    CreatedArgs = MeasureArgs;
                    return true;
                }
            }
            catch (Exception)
            {

            }



            // Reached with fewer than two points, when the annotation cannot be created as a
            // polyline, or on any exception in the try block.
            return false;
        }
    }
}
