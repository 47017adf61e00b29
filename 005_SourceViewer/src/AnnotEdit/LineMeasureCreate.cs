/*
 * Creates a distance-measurement line annotation from a mouse drag on a PDF page. The constructor
 * turns the measure arguments into a pen, a fill brush and a text brush. DrawRaw paints the
 * preview line, its arrow heads and a length label rotated onto the line, then reports angle, drag
 * extent and distance through MeasureSetting's change event. ProcessDrawFinish saves only when
 * CanSave finds the drag longer than MeasureSetting.MoveDetectionLength. ProcessSave clamps
 * CurrentPoint into the page, and SaveInternal converts the screen points to page coordinates and
 * writes the line annotation and its distance measure. StartPoint, CurrentPoint, PageBound and
 * ZoomFactor are inherited and shared by all of these steps.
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
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace MiveVo.AnnotEdit
{
    internal class LineMeasureCreate : MiveVo.Tool
    {
        /// <summary>
        /// Distance between measurement text and the end of the line
        /// </summary>
        
        internal double TextPadding { get; set; } = 10;

        /// <summary>
        /// Set once in the constructor from the handler arguments; supplies style, lead and
        /// metadata values to both the preview and the saved annotation.
        /// </summary>
        internal LineMeasureArgs MeasureArgs { get;set; }

        /// <summary>
        /// Built on FillBrush, so the line and the arrow outlines share the same colour and alpha.
        /// </summary>
        internal Pen DrawPen { get; set; }

        /// <summary>
        /// Fixed at construction as 12 times the zoom in effect at that moment.
        /// </summary>
        internal double DrawArrowSize { get; set; }

        internal SolidColorBrush FillBrush { get; set; }

        internal SolidColorBrush TextBrush { get; set; }

 
        public LineMeasureCreate(MiveVo.AnnotEvent.AnnotHandlerEventArgs Args) : base(Args)
        {
            MeasureArgs = Args as LineMeasureArgs;

            var drawColor = MeasureArgs.LineColor;
            DrawArrowSize = 12 * ZoomFactor;
            // Transparency is read as a fraction when it is at most 1, and as a byte otherwise:
            // 0.5 gives alpha 127 (127.5 truncated), 1 gives 255, and 128 stays 128.
            if (MeasureArgs.Transparency <= 1)
            {
                drawColor.A = (byte)(MeasureArgs.Transparency * 255);
            }
            else
            {
                drawColor.A = (byte)(MeasureArgs.Transparency);
            }
            FillBrush = new SolidColorBrush(drawColor);
            // The label brush uses the font colour as given, without the line's transparency.
            TextBrush = new SolidColorBrush(MeasureArgs.FontColor);
            DrawPen = new Pen(FillBrush, MeasureArgs.LineWidth);
            if (MeasureArgs.LineDash != null && MeasureArgs.LineDash.Dashes.Count > 0)
            {
                DashStyle dashStyle = new DashStyle();
                foreach (var iDash in MeasureArgs.LineDash.Dashes)
                {
                    // WPF dash lengths are multiples of the pen thickness, so each value is
                    // divided by the line width: a dash of 6 with width 2 becomes 3.
                    dashStyle.Dashes.Add(iDash / MeasureArgs.LineWidth);
                }
                DrawPen.DashStyle = dashStyle;
                // A flat cap stops the dashes from growing past their set lengths.
                DrawPen.DashCap = PenLineCap.Flat;
            }
        }

        protected override void DrawRaw()
        {
            Rect pageBound = Helpers.GetDpiUnrelatedRect(PageBound);
            // With Shift held, CalcAnglePoint snaps the point and the result is written back into
            // CurrentPoint, so it persists beyond this draw.
            if(Keyboard.IsKeyDown(Key.LeftShift)||Keyboard.IsKeyDown(Key.RightShift))
            {
                this.CurrentPoint = MeasureSetting.CalcAnglePoint(this.CurrentPoint, this.StartPoint,pageBound);
            }

            // Only this copy is clamped into the page; the drag extent reported later is still
            // computed from the unclamped CurrentPoint.
            Point endPoint = CurrentPoint;
            endPoint.X = Math.Max(pageBound.Left, endPoint.X);
            endPoint.X = Math.Min(pageBound.Right, endPoint.X);
            endPoint.Y = Math.Max(pageBound.Top, endPoint.Y);
            endPoint.Y = Math.Min(pageBound.Bottom, endPoint.Y);

            double length = MeasureSetting.GetMeasureLength(StartPoint, endPoint, ZoomFactor);
            ArrowHelper arrowHelper = new ArrowHelper();
            arrowHelper.LineStart = StartPoint;
            arrowHelper.LineEnd = endPoint;
            // The arrow length is at least three pen widths: width 2 at zoom 1 gives max(6, 12) =
            // 12.
            arrowHelper.ArrowLength = (uint)Math.Max(DrawPen.Thickness * 3, DrawArrowSize * ZoomFactor);
            arrowHelper.StartSharp = MeasureArgs.HeadLineType;
            arrowHelper.EndSharp = MeasureArgs.TailLineType;
            arrowHelper.BuildArrowBody();
           
            // The shaft is stroked with no fill, while the arrow heads below are filled with
            // FillBrush.
            DrawContext?.DrawGeometry(null, DrawPen, arrowHelper.Body);


            if (arrowHelper.StartArrow != null)
            {
                DrawContext?.DrawGeometry(FillBrush, DrawPen, arrowHelper.StartArrow);
            }

            if (arrowHelper.EndArrow != null)
            {
                DrawContext?.DrawGeometry(FillBrush, DrawPen, arrowHelper.EndArrow);
            }
             
            // The label is the precision-formatted length followed by the translate unit; the same
            // string is later reported as the distance.
            FormattedText formattedText = new FormattedText(string.Format("{0} {1}",
                MeasureSetting.GetPrecisionData(length), MeasureSetting.RulerTranslateUnit), CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface("YaHei"), 16, TextBrush);
            Vector measLine = endPoint - StartPoint;
            // The label is drawn only if the line is longer than the text plus padding: text 80
            // wide needs a line longer than 90.
            if (measLine.Length > formattedText.Width + TextPadding)
            {
                // For a rightward drag, the text is placed above the end of a horizontal line of
                // equal length from StartPoint, then rotated about StartPoint onto the real line.
                // For a line toward (1,1), AngleBetween returns -45, so the rotation is +45, which
                // is clockwise in y-down coordinates.
                if (endPoint.X >= StartPoint.X)
                {
                    Point startText = new Point(StartPoint.X + measLine.Length, StartPoint.Y);
                    Point textPoint1 = new Point(startText.X - formattedText.Width - TextPadding, startText.Y - formattedText.Height);
                    Vector refLineVector = startText - StartPoint;
                    RotateTransform rotateTransform = new RotateTransform();
                    rotateTransform.CenterX = StartPoint.X;
                    rotateTransform.CenterY = StartPoint.Y;
                    double angle = Vector.AngleBetween(measLine, refLineVector);
                    rotateTransform.Angle = -angle;
                    this.DrawContext?.PushTransform(rotateTransform);
                    this.DrawContext?.DrawText(formattedText, textPoint1);
                    // Pop removes the rotation, so later drawing is not rotated.
                    this.DrawContext.Pop();
                }
                else
                {
                    // For a leftward drag, the reference line points left and the text sits just
                    // inside its far end. Because the rotation is measured from a leftward vector,
                    // the label keeps reading left to right.
                    Point refPoint = new Point(StartPoint.X - measLine.Length, StartPoint.Y);
                    Point textPoint2 = new Point(refPoint.X + TextPadding, refPoint.Y - formattedText.Height);

                    Vector refLineVector = refPoint - StartPoint;
                    RotateTransform rotateTransform = new RotateTransform();
                    rotateTransform.CenterX = StartPoint.X;
                    rotateTransform.CenterY = StartPoint.Y;
                    double angle = Vector.AngleBetween(measLine, refLineVector);
                    rotateTransform.Angle = -angle;
                    this.DrawContext?.PushTransform(rotateTransform);
                    this.DrawContext?.DrawText(formattedText, textPoint2);
                    this.DrawContext.Pop();
                }
            }


            Vector referLine = new Vector(1, 0);
            MeasureEventArgs measArgs = new MeasureEventArgs();
            measArgs.Angle = (int)Math.Abs(Vector.AngleBetween(measLine, referLine));
            measArgs.RulerTranslateUnit = MeasureSetting.RulerTranslateUnit;
            measArgs.RulerTranslate = MeasureSetting.RulerTranslate;
            measArgs.RulerBase = MeasureSetting.RulerBase;
            measArgs.RulerBaseUnit = MeasureSetting.RulerBaseUnit;
            measArgs.Precision = MeasureSetting.Precision;

            var dragVect = CurrentPoint - StartPoint;
            // The drag is divided by the zoom and scaled by 72/96 to give points: 96 pixels at
            // zoom 1 becomes 72.
            measArgs.MousePos = new Point((int)Math.Abs(dragVect.X / ZoomFactor / 96 * 72), (int)Math.Abs(dragVect.Y / ZoomFactor / 96 * 72));
            measArgs.Type = CPDFMeasureType.CPDF_DISTANCE_MEASURE;
            measArgs.Distance = formattedText.Text;
            MeasureSetting.InvokeMeasureChangeEvent(this, measArgs);
        }

        /// <summary>
        /// Clamps the same way as DrawRaw but without Shift snapping; the length must strictly
        /// exceed MoveDetectionLength, so a plain click saves nothing.
        /// </summary>
        public override bool CanSave()
        {
            Point endPoint = CurrentPoint;
            Rect pageBound = Helpers.GetDpiUnrelatedRect(PageBound);
            endPoint.X = Math.Max(pageBound.Left, endPoint.X);
            endPoint.X = Math.Min(pageBound.Right, endPoint.X);
            endPoint.Y = Math.Max(pageBound.Top, endPoint.Y);
            endPoint.Y = Math.Min(pageBound.Bottom, endPoint.Y);
            if ((endPoint - StartPoint).Length > MeasureSetting.MoveDetectionLength)
            {
                return true;
            }
            return false;
        }

        public override void ProcessDrawFinish()
        {
            if (CanSave())
            {
                ProcessSave();
            }
        }

        /// <summary>
        /// Snapping and clamping are written back into CurrentPoint first, because SaveInternal
        /// reads CurrentPoint directly.
        /// </summary>
        public override bool ProcessSave()
        {
            Rect pageBound = Helpers.GetDpiUnrelatedRect(PageBound);
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                this.CurrentPoint = MeasureSetting.CalcAnglePoint(this.CurrentPoint, this.StartPoint, pageBound);
            }

           

            Point actualEndPoint = CurrentPoint;
            actualEndPoint.X = Math.Max(pageBound.Left, actualEndPoint.X);
            actualEndPoint.X = Math.Min(pageBound.Right, actualEndPoint.X);
            actualEndPoint.Y = Math.Max(pageBound.Top, actualEndPoint.Y);
            actualEndPoint.Y = Math.Min(pageBound.Bottom, actualEndPoint.Y);
            CurrentPoint = actualEndPoint;
            return SaveInternal();
        }

        /// <summary>
        /// Returns false for a line of length 2 or less, when no line annotation is created, or
        /// when any exception is thrown; exceptions are swallowed.
        /// </summary>
        internal override bool SaveInternal()
        {
            try
            {
                Vector measLine = CurrentPoint - StartPoint;
                if (measLine.Length > 2)
                {
                    CPDFPage page = Document.PageAtIndex(PageIndex, true);
                    CPDFLineAnnotation lineAnnot = page.CreateAnnot(C_ANNOTATION_TYPE.C_ANNOTATION_LINE) as CPDFLineAnnotation;
                    if (lineAnnot == null)
                    {
                        return false;
                    }

                
                    // Screen to page coordinates: DPI conversion, subtract the page origin, divide
                    // by zoom, add the crop offset, then multiply by InvertScaleFactor. A
                    // converted X of 250 with page left 50, zoom 2 and crop 0 gives 100 before the
                    // final factor.
                    Point refStartPoint = new Point(((Helpers.GetDpiRelatedNum(StartPoint.X) - PageBound.Left) / ZoomFactor) + CropLeft,
                                                                   ((Helpers.GetDpiRelatedNum(StartPoint.Y) - PageBound.Top) / ZoomFactor) + CropTop);
                    Point refEndPoint = new Point(((Helpers.GetDpiRelatedNum(CurrentPoint.X) - PageBound.Left) / ZoomFactor) + CropLeft,
                                                             ((Helpers.GetDpiRelatedNum(CurrentPoint.Y) - PageBound.Top) / ZoomFactor) + CropTop);
                    Point refActualStartPoint = new Point(refStartPoint.X * Helpers.InvertScaleFactor, refStartPoint.Y * Helpers.InvertScaleFactor);
                    Point refActualEndPoint = new Point(refEndPoint.X * Helpers.InvertScaleFactor, refEndPoint.Y * Helpers.InvertScaleFactor);

                    // Rect normalises its two corners, so a drag in any direction yields a
                    // positive size.
                    Rect rect = new Rect(refActualStartPoint, refActualEndPoint);
                    lineAnnot.SetLineType(MeasureArgs.HeadLineType, MeasureArgs.TailLineType);
                    byte[] lineColors = { MeasureArgs.LineColor.R, MeasureArgs.LineColor.G, MeasureArgs.LineColor.B };
                    lineAnnot.SetLineColor(lineColors);
                    // Uses the same fraction-or-byte rule as the constructor, but rounds: 0.5
                    // casts to byte 0, which is at most 1, so Math.Round(127.5) stores 128.
                    byte transparency = (byte)MeasureArgs.Transparency;
                    if (transparency <= 1)
                    {
                        transparency = (byte)(Math.Round(MeasureArgs.Transparency * 255));
                    }
                    lineAnnot.SetTransparency(transparency);
                    lineAnnot.SetLineWidth((float)MeasureArgs.LineWidth);
                    lineAnnot.SetLinePoints(new CPoint((float)refActualStartPoint.X, (float)refActualStartPoint.Y), new CPoint((float)refActualEndPoint.X, (float)refActualEndPoint.Y));
                    // CRect takes left, bottom, right, top in that order.
                    lineAnnot.SetRect(new CRect((float)rect.Left, (float)rect.Bottom, (float)rect.Right, (float)rect.Top));
                    // Border style is written only when LineDash is set. An empty list means
                    // solid; otherwise the dash values are saved unscaled, unlike the preview pen,
                    // which divides them by the width.
                    if (MeasureArgs.LineDash != null)
                    {
                        if (MeasureArgs.LineDash.Dashes.Count == 0)
                        {
                            lineAnnot.SetBorderStyle(C_BORDER_STYLE.BS_SOLID, new float[0]);
                        }
                        else
                        {
                            List<float> dashs = new List<float>();
                            foreach (var iDash in MeasureArgs.LineDash.Dashes)
                            {
                                dashs.Add((float)iDash);
                            }
                            lineAnnot.SetBorderStyle(C_BORDER_STYLE.BS_DASHDED, dashs.ToArray());
                        }
                    }
                    lineAnnot.SetCreationDate(Helpers.GetCurrentPdfTime());
                    // Author and content are written only when they are non-empty.
                    if (MeasureArgs.Author != null && MeasureArgs.Author != string.Empty)
                    {
                        lineAnnot.SetAuthor(MeasureArgs.Author);
                    }
                    if (MeasureArgs.Content != null && MeasureArgs.Content != string.Empty)
                    {
                        lineAnnot.SetContent(MeasureArgs.Content);
                    }
                    // The lock flag is written only when it differs from the new annotation's
                    // current value.
                    if (lineAnnot.GetIsLocked() != MeasureArgs.Locked)
                    {
                        lineAnnot.SetIsLocked(MeasureArgs.Locked);
                    }

                    CPDFDistanceMeasure distance = lineAnnot.GetDistanceMeasure();
                    if (distance != null)
                    {
                        // The saved precision comes from GetMeasureSavePrecision, while the
                        // preview label uses GetPrecisionData.
                        CPDFMeasureInfo measureInfo = new CPDFMeasureInfo();
                        measureInfo.Unit = MeasureSetting.RulerBaseUnit;
                        measureInfo.Precision = MeasureSetting.GetMeasureSavePrecision();
                        measureInfo.RulerBase = (float)MeasureSetting.RulerBase;
                        measureInfo.RulerBaseUnit = MeasureSetting.RulerBaseUnit;
                        measureInfo.RulerTranslate = (float)MeasureSetting.RulerTranslate;
                        measureInfo.RulerTranslateUnit = MeasureSetting.RulerTranslateUnit;
                        measureInfo.CaptionType = CPDFCaptionType.CPDF_CAPTION_LENGTH;

                        distance.SetLeadLength((float)MeasureArgs.LeadLength);
                        distance.SetLeadExtension((float)MeasureArgs.LeadExtension);
                        distance.SetLeadOffset((float)MeasureArgs.LeadOffset);
                        distance.SetMeasureInfo(measureInfo);
                        distance.SetMeasureScale(measureInfo.RulerBase, measureInfo.RulerBaseUnit, measureInfo.RulerTranslate, measureInfo.RulerTranslateUnit);



                        CTextAttribute textAttribute = new CTextAttribute();
                        byte[] fontColor = { MeasureArgs.FontColor.R, MeasureArgs.FontColor.G, MeasureArgs.FontColor.B };
                        textAttribute.FontColor = fontColor;
                        textAttribute.FontSize = (float)MeasureArgs.FontSize;
                        textAttribute.FontName = CTextAttribute.CFontNameHelper.ObtainFontName(CTextAttribute.CFontNameHelper.GetFontType(MeasureArgs.FontName), MeasureArgs.IsBold, MeasureArgs.IsItalic);
                        distance.SetTextAttribute(textAttribute);
                        // Called after the leads, measure info, scale and text attributes are all
                        // set on the measure.
                        distance.UpdateAnnotMeasure();
                    }
                    // The appearance is updated before the annotation handle is released;
                    // lineAnnot is not touched after release.
                    lineAnnot.UpdateAp();
                    lineAnnot.ReleaseAnnot();

                    MeasureArgs.PageIndex = PageIndex;
                    // Assumes the new annotation is the last one on the page, so its index is
                    // count minus one. CreatedArgs receives the MeasureArgs instance itself.
                    MeasureArgs.AnnotIndex = page.GetAnnotCount() - 1;
                    AnnotIndex = MeasureArgs.AnnotIndex;
                    CreatedArgs = MeasureArgs;
                    return true;
                }
            }
            catch (Exception) { }
            return false;
        }
    }
}
