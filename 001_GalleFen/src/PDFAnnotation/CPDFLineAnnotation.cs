using GalleFen.Import;
using GalleFen.Measure;
using GalleFen.NativeMethod;
using GalleFen.PDFPage;
using System;

namespace GalleFen.PDFAnnotation
{
    /// <summary>
    /// Line annotation.
    /// </summary>
    public class CPDFLineAnnotation : CPDFAnnotation
    {
        /// <summary>
        /// The head style of the line.
        /// </summary>
        public C_LINE_TYPE HeadLineType { get; private set; } = C_LINE_TYPE.LINETYPE_NONE;

        /// <summary>
        /// The tail style of the line.
        /// </summary>
        public C_LINE_TYPE TailLineType { get; private set; } = C_LINE_TYPE.LINETYPE_NONE;

        /// <summary>
        /// The line color.
        /// </summary>
        public byte[] LineColor { get; private set; } = null;

        /// <summary>
        /// The fill color of the graphic.
        /// </summary>
        public byte[] BgColor { get; private set; } = null;

        /// <summary>
        /// Line transparency.
        /// </summary>
        public byte Transparency { get; private set; } = 255;

        /// <summary>
        /// Whether to set the fill color. The default value is not set.
        /// </summary>
        public bool HasBgColor { get; private set; } = false;

        /// <summary>
        /// The linewidth of the PDFLine.
        /// </summary>
        public float LineWidth { get; private set; } = 0f;

        /// <summary>
        /// The start point and end point of the line.
        /// </summary>
        public CPoint[] Points { get; private set; } = null;

        /// <summary>
        /// Line border style.
        /// </summary>
        public C_BORDER_STYLE BorderStyle { get; private set; } = C_BORDER_STYLE.BS_SOLID;

        /// <summary>
        /// Line dash pattern.
        /// </summary>
        public float[] Dash { get; private set; } = null;

        /// <summary>
        /// Reads head and tail types, colours, width, end points and border style once. With an
        /// invalid handle, all properties keep their defaults.
        /// </summary>
        internal CPDFLineAnnotation(CPDFPage page, IntPtr annotPtr) : base(page, annotPtr, C_ANNOTATION_TYPE.C_ANNOTATION_LINE)
        {
            if (!IsValid()) {
                return;
            }
            C_LINE_TYPE headType = C_LINE_TYPE.LINETYPE_NONE;
            C_LINE_TYPE tailType = C_LINE_TYPE.LINETYPE_NONE;
            CPDFNative.GetLineType(annotPtr, ref headType, ref tailType);
            HeadLineType = headType;
            TailLineType = tailType;

            Transparency = GetTransparency();

            LineColor = GetRGBColor();

            // Without a fill, BgColor holds a white placeholder and HasBgColor is false.
            byte[] fillColor = new byte[3];
            HasBgColor = GetFilledRGBColor(ref fillColor);
            if (HasBgColor) {
                BgColor = fillColor;
            } else {
                BgColor = new byte[3];
                BgColor[0] = 255;
                BgColor[1] = 255;
                BgColor[2] = 255;
            }

            LineWidth = GetBorderWidth();

            // Always two elements, start then end, filled in place by the native call.
            Points = new CPoint[2];
            CPDFNative.GetLinePoint(Page.PagePtr, AnnotPtr, ref Points[0], ref Points[1]);

            float width = 0;
            C_BORDER_STYLE bs = C_BORDER_STYLE.BS_SOLID;
            // The dash array is sized from the native count before it is filled. The width read
            // alongside is discarded in favour of GetBorderWidth.
            int len = CPDFNative.GetAnnotBorderStyleDashSize(annotPtr);
            Dash = new float[len];
            CPDFNative.GetAnnotBorderStyle(annotPtr, ref bs, ref width, Dash);
            if (Enum.IsDefined(typeof(C_BORDER_STYLE), bs)) {
                this.BorderStyle = bs;
            } else {
                BorderStyle = C_BORDER_STYLE.BS_SOLID;
            }
        }

        /// <summary>
        /// Line segment Setting Annotation.
        /// </summary>
        /// <param name="startPoint"></param>
        /// <param name="endPoint"></param>
        /// <returns></returns>
        public bool SetLinePoints(CPoint startPoint, CPoint endPoint)
        {
            if (!IsValid()) {
                return false;
            }
            if (!CPDFNative.SetLinePoint(Page.PagePtr, AnnotPtr, startPoint, endPoint)) {
                return false;
            }
            // Updates the existing array in place.
            Points[0] = startPoint;
            Points[1] = endPoint;
            return true;
        }

        /// <summary>
        /// Setting the head and tail Styles of the Straight Line.
        /// </summary>
        /// <param name="startType"></param>
        /// <param name="endType"></param>
        /// <returns></returns>
        public bool SetLineType(C_LINE_TYPE startType, C_LINE_TYPE endType)
        {
            // LINETYPE_UNKNOWN is rejected at either end.
            if (!IsValid() || startType == C_LINE_TYPE.LINETYPE_UNKNOWN || endType == C_LINE_TYPE.LINETYPE_UNKNOWN) {
                return false;
            }
            if (!CPDFNative.SetLineType(AnnotPtr, startType, endType)) {
                return false;
            }
            HeadLineType = startType;
            TailLineType = endType;
            return true;
        }

        /// <summary>
        /// The color to set the line.
        /// </summary>
        /// <param name="lineColor"></param>
        /// <returns></returns>
        public bool SetLineColor(byte[] lineColor)
        {
            if (!SetRGBColor(lineColor)) {
                return false;
            }
            this.LineColor = lineColor;
            return true;
        }

        /// <summary>
        /// The fill color used to set the graphic.
        /// </summary>
        /// <param name="bgColor"></param>
        /// <returns></returns>
        public bool SetBgColor(byte[] bgColor)
        {
            if (!SetFilledRGBColor(bgColor)) {
                return false;
            }
           // Fill transparency is set only when a fill is first added, so the fill starts with the
           // stroke's Transparency. From then on, SetTransparency keeps the two in step.
           if(!this.HasBgColor&& !SetFilledTransparency(this.Transparency)) {
                return false;
            }
            BgColor = bgColor;
            this.HasBgColor = true;
            return true;
        }

        /// <summary>
        /// Setting the Transparency of Annotations.
        /// </summary>
        /// <param name="transparency"></param>
        /// <returns></returns>
        public override bool SetTransparency(byte transparency)
        {
            if (!base.SetTransparency(transparency)) {
                return false;
            }
            // The fill transparency is updated only while a fill exists.
            if(this.HasBgColor&&!SetFilledTransparency(transparency)) {
                return false;
            }
            Transparency = transparency;
            return true;
        }

        /// <summary>
        /// Clear the fill color of the annotation.
        /// </summary>
        /// <returns></returns>
        public bool ClearBgColor()
        {
            if (!IsValid()) {
                return false;
            }
            // Returns true for any valid handle. The cache is reset to the constructor's no-fill
            // state.
            ClearFilledRGBColor();
            ClearFilledTransparency();
            this.HasBgColor = false;
            this.BgColor = new byte[3];
            this.BgColor[0] = 255;
            this.BgColor[1] = 255;
            this.BgColor[2] = 255;
            return true;
        }

        /// <summary>
        /// Setting the linewidth of the Straight Line.
        /// </summary>
        /// <param name="lineWidth"></param>
        /// <returns></returns>
        public bool SetLineWidth(float lineWidth)
        {
            if (!SetBorderWidth(lineWidth)) {
                return false;
            }
            // Writes the width twice, once as the border width and once in the border style,
            // keeping the current style and dash.
            if (!CPDFNative.SetAnnotBorderStyle(this.AnnotPtr, this.BorderStyle, lineWidth, Dash, Dash.Length)) {
                return false;
            }
            this.LineWidth = lineWidth;
            return true;
        }

        /// <summary>
        /// Setting the Annotation Border Style.
        /// </summary>
        /// <param name="bs"></param>
        /// <param name="dash"></param>
        /// <returns></returns>
        public bool SetBorderStyle(C_BORDER_STYLE bs, float[] dash)
        {
            // Keeps the current LineWidth.
            if (!CPDFNative.SetAnnotBorderStyle(this.AnnotPtr, bs, this.LineWidth, dash, dash.Length)) {
                return false;
            }
            this.BorderStyle = bs;
            this.Dash = dash;
            return true;
        }

        /// <summary>
        /// Is the current annotation a measurement line?
        /// </summary>
        /// <returns></returns>
        public bool IsMersured()
        {
            if (!IsValid()) {
                return false;
            }
            return CPDFNative.IsMeasured(AnnotPtr);
        }

        /// <summary>
        /// Created on first use and owned by this annotation. It is released in ReleaseAnnot.
        /// </summary>
        CPDFDistanceMeasure distanceMeasure = null;

        /// <summary>
        /// Returns the measured object of the current annotation.
        /// </summary>
        /// <returns></returns>
        public CPDFDistanceMeasure GetDistanceMeasure()
        {
            if (!IsValid()) {
                return null;
            }
            if (distanceMeasure != null) {
                return distanceMeasure;
            }
            // A zero pointer returns null and is not cached, so a later call tries again.
            IntPtr measurePtr = CPDFNative.InitMeasure(AnnotPtr, CPDFMeasureType.CPDF_DISTANCE_MEASURE);
            if (measurePtr == IntPtr.Zero) {
                return null;
            }
            distanceMeasure = new CPDFDistanceMeasure(this, measurePtr);
            return distanceMeasure;
        }

        /// <summary>
        /// Release the memory of annotation objects.
        /// </summary>
        public override void ReleaseAnnot()
        {
            // The measure is released and cleared after the base release, so it is not released
            // twice.
            base.ReleaseAnnot();
            if(distanceMeasure!=null) {
                distanceMeasure.Release();
                distanceMeasure = null;
            }
        }
    }
}
