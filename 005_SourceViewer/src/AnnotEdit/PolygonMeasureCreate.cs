/*
 * An interactive tool that lets the user draw a polygon area measurement on a PDF page and then
 * writes it out as a polygon annotation. Created seeds DrawPoints with the start point, and
 * SaveClickPoint appends each clicked vertex. While the user draws, DrawRaw renders a preview from
 * a copy of DrawPoints plus the cursor, labels the lengths, and raises the measure-change event
 * with the perimeter and area. ProcessSave finalises the vertex list before SaveInternal converts
 * it to page coordinates and creates the annotation. In rectangle mode, two corner points stand
 * for an axis-aligned rectangle that is expanded into four vertices.
 */
using GalleFen.Import;
using GalleFen.PDFAnnotation;
using GalleFen.PDFPage;
using MiveVo.AnnotEvent;
using MiveVo.Helper;
using MiveVo.PdfViewer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace MiveVo.AnnotEdit
{
    /// <summary>
    /// 多段线量取工具。
    /// </summary>
    internal class PolygonMeasureCreate : MiveVo.Tool
    {
        /// <summary>
        /// 提供用于绘制所有度量注释的属性定义。
        /// </summary>
        internal PolygonMeasureArgs MeasureArgs { get; set; }
        /// <summary>
        /// 获取或设置用于画笔的绘图。
        /// </summary>
        internal Pen DrawPen { get; set; }
        /// <summary>
        /// 获取或设置用于终点画笔的绘图。
        /// </summary>
        internal Pen EndDrawPen { get; set; }
        /// <summary>
        /// 获取或设置文本刷的绘图。
        /// </summary>
        internal SolidColorBrush TextBrush { get; set; }
        /// <summary>
        /// 获取或设置文本的绘图填充。
        /// </summary>
        internal double TextPadding { get; set; } = 10;
        /// <summary>
        /// 获取或设置要绘制的点坐标支持。
        /// </summary>
        internal PointCollection DrawPoints { get; set; } = new PointCollection();

        /// <summary>
        /// Rectangle mode, copied from the creation arguments. When set, the first vertex and one
        /// other point define a rectangle instead of a free polygon.
        /// </summary>
        internal bool isOnlyDrawRect;

        /// <summary>
        /// 初始化区域测量机的新实例。
        /// </summary>
        /// <param name="Args">区域测量机属性参数。</param>
        public PolygonMeasureCreate(AnnotHandlerEventArgs Args) : base(Args)
        {
            // The rest of the constructor reads MeasureArgs, so Args must be a PolygonMeasureArgs.
            MeasureArgs = Args as PolygonMeasureArgs;
            var LineColor = MeasureArgs.LineColor;
            // A transparency of 1 or less is read as a fraction and scaled to 0–255; for example,
            // 0.5 gives (byte)127.5 = 127. Larger values are used as the alpha byte directly.
            if (MeasureArgs.Transparency <= 1)
            {
                LineColor.A = (byte)(MeasureArgs.Transparency * 255);
            }
            else
            {
                LineColor.A = (byte)(MeasureArgs.Transparency);
            }
            DrawPen = new Pen(new SolidColorBrush(LineColor), MeasureArgs.LineWidth);
            // The closing-edge pen takes its own colour and width, and its opacity is set on its
            // brush rather than through the colour's alpha.
            EndDrawPen = new Pen(new SolidColorBrush(MeasureArgs.EndLineColor), MeasureArgs.EndLineWidth);
            EndDrawPen.Brush.Opacity = MeasureArgs.EndTransparency;
            TextBrush = new SolidColorBrush(MeasureArgs.FontColor);
            if (MeasureArgs.LineDash != null && MeasureArgs.LineDash.Dashes.Count > 0)
            {
                DashStyle DashStyle = new DashStyle();
                foreach (var Dash in MeasureArgs.LineDash.Dashes)
                {
                    // WPF measures dash lengths in multiples of pen thickness, so each length is
                    // divided by the line width; a dash of 6 with width 2 becomes 3.
                    DashStyle.Dashes.Add((Dash / MeasureArgs.LineWidth));
                }
                DrawPen.DashStyle = DashStyle;
                DrawPen.DashCap = PenLineCap.Round;
            }
            if (MeasureArgs.EndLineDash != null && MeasureArgs.EndLineDash.Dashes.Count > 0)
            {
                DashStyle DashStyle = new DashStyle();
                foreach (var Dash in MeasureArgs.EndLineDash.Dashes)
                {
                    // Same conversion for the closing-edge pen, using its own width.
                    DashStyle.Dashes.Add((Dash / MeasureArgs.EndLineWidth));
                }
                EndDrawPen.DashStyle = DashStyle;
                EndDrawPen.DashCap = PenLineCap.Round;
            }

            isOnlyDrawRect = Args.IsOnlyDrawRect;
        }

        /// <summary>
        /// 执行绘图逻辑。
        /// </summary>
        protected override void DrawRaw()
        {
            // Page bounds in DPI-independent units; the cursor is clamped to them below.
            Rect Rect = Helpers.GetDpiUnrelatedRect(PageBound);
            // With Shift held and at least one vertex, the cursor is passed through CalcAnglePoint
            // against the last vertex before clamping.
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                if (DrawPoints.Count > 0)
                {
                    CurrentPoint = CurrentPoint.CalcAnglePoint(DrawPoints[DrawPoints.Count - 1], Rect);
                }
            }
            Point CurrPoint = CurrentPoint;
            CurrPoint.X = Math.Max(Rect.Left, CurrPoint.X);
            CurrPoint.X = Math.Min(Rect.Right, CurrPoint.X);
            CurrPoint.Y = Math.Max(Rect.Top, CurrPoint.Y);
            CurrPoint.Y = Math.Min(Rect.Bottom, CurrPoint.Y);
            // Works on a clone so the preview can add rectangle corners or the cursor without
            // changing the stored vertices.
            PointCollection points = DrawPoints.Clone();

            // In rectangle mode with only the start vertex, the cursor is the opposite corner, and
            // the preview uses the four corners in the order top-left, bottom-left, bottom-right,
            // top-right.
            if (isOnlyDrawRect && points.Count == 1)
            {
                Point startPoint = points[0];
                Rect drawRect = new Rect(startPoint, CurrPoint);

                points.Clear();
                points.Add(drawRect.TopLeft);
                points.Add(drawRect.BottomLeft);
                points.Add(drawRect.BottomRight);
                points.Add(drawRect.TopRight);

            }

            if (points.Count > 0)
            {
                PathGeometry path = new PathGeometry();
                PathFigure figure = new PathFigure();
                figure.StartPoint = points[0];
                PolyLineSegment polyline = new PolyLineSegment();

                for (int i = 1; i < points.Count; i++)
                {
                    polyline.Points.Add(points[i]);
                }

                // A rectangle is closed back to its first corner; a free polygon instead runs on
                // to the current cursor.
                if (isOnlyDrawRect)
                {
                    polyline.Points.Add(points[0]);
                    
                }
                else
                {
                    // polyline always gets at least one point here, so the figure always has a
                    // segment once points is non-empty.
                    polyline.Points.Add(CurrPoint);
                }

                if (polyline.Points.Count > 0)
                {
                    figure.Segments.Add(polyline);
                }
                if (figure.Segments.Count > 0)
                {
                    path.Figures.Add(figure);
                }

                DrawContext?.DrawGeometry(null, DrawPen, path);

                if (points.Count > 1)
                {
                    if (isOnlyDrawRect)
                    {
                        DrawContext?.DrawLine(DrawPen, points[0], polyline.Points.Last());
                    }
                    else
                    {
                        // With two or more vertices, the edge from the first vertex to the end of
                        // the polyline is drawn with the closing-edge pen.
                        DrawContext?.DrawLine(EndDrawPen, points[0], polyline.Points.Last());
                    }
                    
                }
                // mArea ends up as the summed edge lengths (the perimeter), and mLength is the
                // length of the current last edge.
                double mArea = 0, mLength = 0;

                if (points.Count > 1)
                {
                    for (int idx = 0; idx < points.Count - 1; idx++)
                    {
                        // Adds the measured length of each edge between stored vertices. For
                        // vertices (0,0),(3,0) and cursor (3,4), the stored edge gives 3, mLength
                        // gives 4, and mArea becomes 7, in whatever units GetMeasureLength
                        // returns.
                        mArea += MeasureSetting.GetMeasureLength(points[idx], points[idx+1], ZoomFactor);
                    }
                }
                mLength = MeasureSetting.GetMeasureLength(points[points.Count - 1], CurrPoint, ZoomFactor);
                if (isOnlyDrawRect)
                {
                    // In rectangle mode, the last edge runs from the last corner back to the first
                    // instead of to the cursor.
                    mLength = MeasureSetting.GetMeasureLength(points[points.Count - 1], points[0], ZoomFactor);
                }
                mArea += mLength;


                Point endPoint = points[points.Count - 1];
                Vector Length = CurrPoint - endPoint;
                FormattedText text = new FormattedText($"{MeasureSetting.GetPrecisionData(mLength)} {MeasureSetting.RulerTranslateUnit}",
                                                        System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                                                        FlowDirection.LeftToRight,
                                                        new Typeface("YaHei"), 16, TextBrush);
                FormattedText textArea = new FormattedText($"{MeasureSetting.GetPrecisionData(mArea)} {MeasureSetting.RulerTranslateUnit}",
                                                        System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                                                        FlowDirection.LeftToRight,
                                                        new Typeface("YaHei"), 16, TextBrush);



                // Labels are drawn only when the segment to the cursor is longer than the label
                // plus padding, or always in rectangle mode.
                if (Length.Length > (text.Width + TextPadding) || isOnlyDrawRect)
                {
                    if (CurrPoint.X >= endPoint.X)
                    {
                        // Lays the label out on a horizontal line of the same length starting at
                        // the last vertex, right-aligned before its end and sitting above it. The
                        // label is then rotated about the vertex by the negated angle between the
                        // real segment and that horizontal, so it follows the segment.
                        Point Horizontal = new Point(endPoint.X + Length.Length, endPoint.Y);
                        Point TextPoint = new Point(Horizontal.X - text.Width - TextPadding, Horizontal.Y - text.Height);
                        Vector Angle = Horizontal - endPoint;
                        RotateTransform rotateTransform = new RotateTransform();
                        rotateTransform.CenterX = endPoint.X;
                        rotateTransform.CenterY = endPoint.Y;
                        double angle = Vector.AngleBetween(Length, Angle);
                        rotateTransform.Angle = -angle;
                        DrawContext?.PushTransform(rotateTransform);
                        if (!isOnlyDrawRect)
                        {
                            DrawContext?.DrawText(text, TextPoint);
                        }
                        // The total is shown only when it exceeds the last edge, that is when
                        // earlier edges add length. It sits to the right of the segment label.
                        if (mArea > mLength)
                        {
                            
                            DrawContext?.DrawText(textArea, new Point(TextPoint.X + text.Width + TextPadding*2, TextPoint.Y));
                        }
                    }
                    else
                    {
                        // Mirror case for a cursor left of the last vertex: the horizontal line
                        // runs leftwards and the label starts just after its far end.
                        Point Horizontal = new Point(endPoint.X - Length.Length, endPoint.Y);
                        Point TextPoint = new Point(Horizontal.X + TextPadding, Horizontal.Y - text.Height);
                        Vector Angle = Horizontal - endPoint;
                        RotateTransform rotateTransform = new RotateTransform();
                        rotateTransform.CenterX = endPoint.X;
                        rotateTransform.CenterY = endPoint.Y;
                        double angle = Vector.AngleBetween(Length, Angle);
                        rotateTransform.Angle = -angle;
                        DrawContext?.PushTransform(rotateTransform);
                        if (!isOnlyDrawRect)
                        {
                            DrawContext?.DrawText(text, TextPoint);
                        }

                        // Here the total goes to the left of the segment label.
                        if (mArea > mLength)
                            DrawContext?.DrawText(textArea, new Point(TextPoint.X - textArea.Width - TextPadding*2, TextPoint.Y));
                    }
                    // Removes the rotation pushed in either branch.
                    DrawContext.Pop();
                }
                //测量回调内容
                MeasureEventArgs data = new MeasureEventArgs();
                if (points.Count < 2)
                {
                    // With a single vertex there is no previous edge to measure an angle against.
                    data.Angle = 0;
                }
                else 
                {
                    Vector fromStartToEndVector = points[points.Count-1] - points[points.Count - 2];
                    Vector currentVecto1 = endPoint - CurrPoint;
                    // The angle between the last stored edge and the vector from the cursor back
                    // to the last vertex, made positive and truncated to an integer. Rectangle
                    // mode overrides it with a fixed 90.
                    data.Angle = (int)Math.Abs(Vector.AngleBetween(currentVecto1, fromStartToEndVector));

                    if (isOnlyDrawRect)
                    {
                        data.Angle = 90;
                    }
                }
                List<Point> pathPoints = new List<Point>();

                if (!isOnlyDrawRect) 
                {
                    // Adds the cursor as the closing vertex so the area covers the polygon as it
                    // currently looks.
                    points.Add(CurrPoint);
                }
                foreach (Point pt in points)
                {
                    // Maps a screen point to page space: convert to DPI-related units, remove the
                    // page origin, undo the zoom, then add the crop offset. SaveInternal uses the
                    // same mapping.
                    Point tempPt = new Point(
                        (pt.X.GetDpiRelatedNum() - PageBound.Left) / ZoomFactor + CropLeft,
                        (pt.Y.GetDpiRelatedNum() - PageBound.Top) / ZoomFactor + CropTop
                        );
                    tempPt = new Point(tempPt.X * Helpers.InvertScaleFactor, tempPt.Y * Helpers.InvertScaleFactor);
                    pathPoints.Add(new Point((float)tempPt.X, (float)tempPt.Y));
                }

                // ComputePolygonArea is fed the same page-space points that SaveInternal writes to
                // the annotation.
                double area = MeasureSetting.ComputePolygonArea(pathPoints );
                var mMeasureAreaRatio = MeasureSetting.GetMeasureAreaRatio();
                var mScaleFactor = MeasureSetting.RulerTranslate / MeasureSetting.RulerBase;
                // Area scales with the square of linear factors, so both the ratio and the ruler
                // scale are squared. For example, area 10 with ratio 2 and scale 3 gives 10 × 4 ×
                // 9 = 360.
                var mAreaDetail = area * mMeasureAreaRatio * mMeasureAreaRatio * mScaleFactor * mScaleFactor;
                data.RulerTranslateUnit = MeasureSetting.RulerTranslateUnit;
                data.RulerTranslate = MeasureSetting.RulerTranslate;
                data.RulerBase = MeasureSetting.RulerBase;
                data.RulerBaseUnit = MeasureSetting.RulerBaseUnit;
                data.Precision = MeasureSetting.Precision;
                data.Type = GalleFen.Measure.CPDFMeasureType.CPDF_AREA_MEASURE;

                // Distance carries the perimeter text, and Area carries the converted area with a
                // "sq" unit.
                data.Distance = textArea.Text;
                data.Area = $"{MeasureSetting.GetPrecisionData(mAreaDetail)} sq {MeasureSetting.RulerTranslateUnit}";
                MeasureSetting.InvokeMeasureChangeEvent(this, data);
            }
        }

        public override bool CanSave()
        {
            // Always reports false; the save path is ProcessSave.
            return false;
        }
        public override bool ProcessSave()
        {
            // With no vertices at all there is nothing to finish.
            if (DrawPoints.Count < 1)
            {
                return false;
            }

            if (isOnlyDrawRect)
            {
                // Rectangle mode with exactly two points is expanded in place into four corners,
                // in the same order as the preview.
                if (DrawPoints.Count == 2)
                {
                    Rect drawRect = new Rect(DrawPoints[0], DrawPoints[1]);

                    DrawPoints.Clear();
                    DrawPoints.Add(drawRect.TopLeft);
                    DrawPoints.Add(drawRect.BottomLeft);
                    DrawPoints.Add(drawRect.BottomRight);
                    DrawPoints.Add(drawRect.TopRight);
                }
            }
            else
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    // With Shift held, the last stored vertex is dropped before saving.
                    DrawPoints.RemoveAt(DrawPoints.Count - 1);
                }
            }
                

            return SaveInternal();
        }
        internal override bool SaveInternal()
        {
            try
            {
                // A polygon needs at least two vertices; with fewer, or on any exception, the
                // method returns false.
                if (DrawPoints.Count > 1)
                {
                    var mDrawPage = Document.PageAtIndex(PageIndex, true);
                    var mAnnot = mDrawPage.CreateAnnot(GalleFen.PDFAnnotation.C_ANNOTATION_TYPE.C_ANNOTATION_POLYGON) as CPDFPolygonAnnotation;
                    if (mAnnot == null)
                    {
                        return false;
                    }
                    List<CPoint> points = new List<CPoint>();
                    foreach (var vertice in DrawPoints)
                    {
                        // Same screen-to-page mapping as in DrawRaw.
                        Point tempPt = new Point(
                        (vertice.X.GetDpiRelatedNum() - PageBound.Left) / ZoomFactor + CropLeft,
                        (vertice.Y.GetDpiRelatedNum() - PageBound.Top) / ZoomFactor + CropTop
                        );
                        tempPt = new Point(tempPt.X * Helpers.InvertScaleFactor, tempPt.Y * Helpers.InvertScaleFactor);
                        points.Add(new CPoint((float)tempPt.X, (float)tempPt.Y));
                    }

                    // The vertex bounds become the annotation rectangle; CRect receives left, maxY
                    // as top, right, minY as bottom.
                    var tMinX = points.Select(x => x.x).Min();
                    var tMaxX = points.Select(x => x.x).Max();
                    var tMinY = points.Select(x => x.y).Min();
                    var tMaxY = points.Select(x => x.y).Max();

                    
                    // Colours are stored as RGB only; opacity is set separately through
                    // SetTransparency.
                    var mLineColor = new byte[] { MeasureArgs.LineColor.R, MeasureArgs.LineColor.G, MeasureArgs.LineColor.B };
                    mAnnot.SetLineColor(mLineColor);
                    // A transparent fill colour means no background colour is set.
                    if (MeasureArgs.FillColor != Colors.Transparent)
                    {
                        byte[] mFillColor = new byte[] { MeasureArgs.FillColor.R, MeasureArgs.FillColor.G, MeasureArgs.FillColor.B };
                        mAnnot.SetBgColor(mFillColor);
                    }


                    // The value is cast to a byte first and then tested. For example, 0.5 casts to
                    // 0, so it is rescaled to Math.Round(127.5) = 128, and 1.0 casts to 1 and
                    // becomes 255. Values above 1 keep their truncated byte.
                    var mTransParency = (byte)MeasureArgs.Transparency;
                    if (mTransParency <= 1)
                    {
                        mTransParency = (byte)Math.Round((MeasureArgs.Transparency * 255));
                    }
                    mAnnot.SetTransparency(mTransParency);
                    mAnnot.SetLineWidth((float)MeasureArgs.LineWidth);
                    mAnnot.SetPoints(points);
                    mAnnot.SetRect(new CRect((float)tMinX, (float)tMaxY, (float)tMaxX, (float)tMinY));

                    // A null dash list leaves the border style untouched, an empty one sets it to
                    // solid, and otherwise the raw dash lengths are stored without the width
                    // division applied to the pen.
                    if (MeasureArgs.LineDash != null)
                    {
                        if (MeasureArgs.LineDash.Dashes.Count == 0)
                        {
                            mAnnot.SetBorderStyle(C_BORDER_STYLE.BS_SOLID, new float[0]);
                        }
                        else
                        {
                            List<float> dashes = new List<float>();
                            foreach (var item in MeasureArgs.LineDash.Dashes)
                            {
                                dashes.Add((float)item);
                            }
                            mAnnot.SetBorderStyle(C_BORDER_STYLE.BS_DASHDED, dashes.ToArray());
                        }
                    }
                    mAnnot.SetCreationDate(Helpers.GetCurrentPdfTime());

                    // Author and content are written only when they are non-empty.
                    if (MeasureArgs.Author != null && MeasureArgs.Author != string.Empty)
                    {
                        mAnnot.SetAuthor(MeasureArgs.Author);
                    }
                    if (MeasureArgs.Content != null && MeasureArgs.Content != string.Empty)
                    {
                        mAnnot.SetContent(MeasureArgs.Content);
                    }
                    // The lock flag is written only when it differs from the new annotation's
                    // current value.
                    if (mAnnot.GetIsLocked() != MeasureArgs.Locked)
                    {
                        mAnnot.SetIsLocked(MeasureArgs.Locked);
                    }

                    var mAreaMeasure = mAnnot.GetAreaMeasure();
                    if (mAreaMeasure != null)
                    {
                        GalleFen.Measure.CPDFMeasureInfo measureInfo = new GalleFen.Measure.CPDFMeasureInfo();
                        measureInfo.Unit = MeasureSetting.RulerBaseUnit;
                        measureInfo.Precision = MeasureSetting.GetMeasureSavePrecision();
                        measureInfo.RulerBase = (float)MeasureSetting.RulerBase;
                        measureInfo.RulerBaseUnit = MeasureSetting.RulerBaseUnit;
                        measureInfo.RulerTranslate = (float)MeasureSetting.RulerTranslate;
                        measureInfo.RulerTranslateUnit = MeasureSetting.RulerTranslateUnit;

                        // Caption flags are OR-ed together, so both area and length captions can
                        // be enabled at once.
                        if (MeasureSetting.IsShowArea)
                        {
                            measureInfo.CaptionType |= GalleFen.Measure.CPDFCaptionType.CPDF_CAPTION_AREA;
                        }
                        if (MeasureSetting.IsShowLength)
                        {
                            measureInfo.CaptionType |= GalleFen.Measure.CPDFCaptionType.CPDF_CAPTION_LENGTH;
                        }

                        mAreaMeasure.SetMeasureInfo(measureInfo);
                        mAreaMeasure.SetMeasureScale(measureInfo.RulerBase, measureInfo.RulerBaseUnit, measureInfo.RulerTranslate, measureInfo.RulerTranslateUnit);

                        CTextAttribute mTextAttribute = new CTextAttribute();
                        var mFontColor = new byte[] { MeasureArgs.FontColor.R, MeasureArgs.FontColor.G, MeasureArgs.FontColor.B };
                        mTextAttribute.FontColor = mFontColor;
                        mTextAttribute.FontSize = (float)MeasureArgs.FontSize;
                        mTextAttribute.FontName = CTextAttribute.CFontNameHelper.ObtainFontName(CTextAttribute.CFontNameHelper.GetFontType(MeasureArgs.FontName), MeasureArgs.IsBold, MeasureArgs.IsItalic);

                        mAnnot.SetTextAttribute(mTextAttribute);

                        // Runs after the measure info, scale and text attributes are set, so the
                        // measurement is computed from them.
                        mAreaMeasure.UpdateAnnotMeasure();

                    }
                    



                    // The appearance is regenerated after all properties are set, and then the
                    // native handle is released.
                    mAnnot.UpdateAp();

                    mAnnot.ReleaseAnnot();

                    MeasureArgs.PageIndex = PageIndex;
                    // Takes the new annotation to be the last one on the page, so its index is the
                    // page's annotation count minus one.
                    MeasureArgs.AnnotIndex = mDrawPage.GetAnnotCount() - 1;
                    AnnotIndex = MeasureArgs.AnnotIndex;
                    CreatedArgs = MeasureArgs;
                    return true;
                }
            }
            catch (Exception) { }
            return false;

        }
        public override void Created()
        {
            // The press point becomes the first vertex, and later clicks are appended by
            // SaveClickPoint.
            DrawPoints.Add(StartPoint);
        }
        public void SaveClickPoint(Point newPoint)
        {
            // With Shift held, the point passed through CalcAnglePoint is appended only when a
            // previous vertex exists. This path neither clamps nor checks for duplicates.
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                Rect Rect = Helpers.GetDpiUnrelatedRect(PageBound);
                if (DrawPoints.Count > 0)
                {
                    DrawPoints.Add(newPoint.CalcAnglePoint(DrawPoints[DrawPoints.Count - 1], Rect));
                }
            }
            else
            {
                Point CurrPoint = newPoint;
                Rect Rect = Helpers.GetDpiUnrelatedRect(PageBound);
                CurrPoint.X = Math.Max(Rect.Left, CurrPoint.X);
                CurrPoint.X = Math.Min(Rect.Right, CurrPoint.X);
                CurrPoint.Y = Math.Max(Rect.Top, CurrPoint.Y);
                CurrPoint.Y = Math.Min(Rect.Bottom, CurrPoint.Y);
                // Clamped clicks that exactly match an existing vertex are ignored, so a repeated
                // click adds no zero-length edge.
                if (!DrawPoints.Contains(CurrPoint))
                {
                    DrawPoints.Add(CurrPoint);
                }
            }
            
        }
    }
}
