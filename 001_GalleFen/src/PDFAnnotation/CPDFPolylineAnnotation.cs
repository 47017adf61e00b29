/*
 * Wraps a native polyline annotation, an open chain of vertices that can have markers at its head
 * and tail, and keeps a managed copy of its line types, colours, opacity, border, vertices and
 * rectangle. The constructor reads each value once from the native handle. Each setter writes to
 * the native side first and changes the cached property only if that write succeeds. Vertices
 * arrive through a callback that appends them to Points. A perimeter-measure object is created on
 * first request, cached, and released together with the annotation.
 */
using GalleFen.Import;
using GalleFen.Measure;
using GalleFen.NativeMethod;
using GalleFen.PDFPage;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;

namespace GalleFen.PDFAnnotation
{
    /// <summary>
    /// 折线标注类
    /// </summary>
    public class CPDFPolylineAnnotation : CPDFAnnotation
    {
        /// <summary>
        /// 线头点类型
        /// </summary>
        public C_LINE_TYPE HeadLineType { get; private set; }

        /// <summary>
        /// 线尾点类型
        /// </summary>
        public C_LINE_TYPE TailLineType { get; private set; }

        /// <summary>
        /// 折线线条颜色
        /// </summary>
        public byte[] LineColor { get; private set; }

        /// <summary>
        /// 折线背景色
        /// </summary>
        public byte[] BgColor { get; private set; }

        /// <summary>
        /// 折线透明度
        /// </summary>
        public byte Transparency { get; private set; }

        /// <summary>
        /// 是否有背景色
        /// </summary>
        public bool HasBgColor { get; private set; }

        /// <summary>
        /// 折线线宽
        /// </summary>
        public float LineWidth { get; private set; }

        /// <summary>
        /// 折线标注的边线样式
        /// </summary>
        public C_BORDER_STYLE BorderStyle { get; private set; }

        /// <summary>
        /// 边线虚线属性值
        /// </summary>
        public float[] Dash { get; private set; }

        /// <summary>
        /// 坐标点
        /// </summary>
        public List<CPoint> Points { get; private set; }

        /// <summary>
        /// 标注区域
        /// </summary>
        public CRect Rect { get; private set; }
        /// <summary>
        /// Stored in a field so the delegate behind the function pointer given to GetVertices stays
        /// reachable for as long as this object does.
        /// </summary>
        private GalleFen.Import.PointsCallback callback;
        /// <summary>
        /// Filled lazily by GetPerimeterMeasure and cleared in ReleaseAnnot.
        /// </summary>
        private CPDFPerimeterMeasure perimeterMeasure;
        internal CPDFPolylineAnnotation(PDFPage.CPDFPage page, IntPtr annotPtr) : base(page, annotPtr, C_ANNOTATION_TYPE.C_ANNOTATION_POLYLINE)
        {
            // For an invalid handle, every property stays at its default (null arrays and list,
            // zero or first enum values).
            if (!IsValid()) return;

            // Both locals start at NONE and are passed by reference, so NONE is what remains if
            // the native read leaves them unchanged.
            C_LINE_TYPE headLineType = C_LINE_TYPE.LINETYPE_NONE;
            C_LINE_TYPE tailLineType = C_LINE_TYPE.LINETYPE_NONE;
            CPDFNative.GetLineType(annotPtr, ref headLineType, ref tailLineType);
            this.HeadLineType = headLineType;
            this.TailLineType = tailLineType;

            this.Transparency = base.GetTransparency();

            this.LineColor = base.GetRGBColor();

            byte[] bgColor = new byte[3];
            // The native call fills the three-byte buffer, and its return value decides whether a
            // fill is present.
            this.HasBgColor = base.GetFilledRGBColor(ref bgColor);
            if (this.HasBgColor)
            {
                this.BgColor = bgColor;
            }
            else
            {
                // With no fill, BgColor holds white (255,255,255) only as a placeholder;
                // HasBgColor is false in this case.
                this.BgColor = new byte[3];
                this.BgColor[0] = 255;
                this.BgColor[1] = 255;
                this.BgColor[2] = 255;

            }

            this.LineWidth = base.GetBorderWidth();


            float borderWidth = 0;
            var style = C_BORDER_STYLE.BS_SOLID;
            // The dash count sizes the array before the native call writes the dash values into
            // it.
            int dashCount = CPDFNative.GetAnnotBorderStyleDashSize(base.AnnotPtr);
            this.Dash = new float[dashCount];
            CPDFNative.GetAnnotBorderStyle(base.AnnotPtr, ref style, ref borderWidth, this.Dash);
            // A style value that is not a defined enum member falls back to solid.
            if (Enum.IsDefined(typeof(C_BORDER_STYLE), style))
            {
                this.BorderStyle = style;
            }
            else
            {
                this.BorderStyle = C_BORDER_STYLE.BS_SOLID;
            }


            // Points must exist before GetVertices, since the callback appends to it.
            this.Points = new List<CPoint>();
            this.callback = new Import.PointsCallback(this.GetPoints);
            CPDFNative.GetVertices(base.Page.PagePtr, base.AnnotPtr, Marshal.GetFunctionPointerForDelegate(callback));

            // The rectangle is read last, after the vertices.
            this.Rect = GetRect();
        }
        /// <summary>
        /// Callback target: each reported point is appended, so Points keeps the reported order.
        /// </summary>
        void GetPoints(CPoint point)
        {
            this.Points.Add(point);
        }

        /// <summary>
        /// 设置折线的顶点坐标
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public bool SetPoints(List<CPoint> points)
        {
            if (!IsValid()) return false;
            // Each vertex becomes an x,y pair, so three points give six floats, and the six is
            // what is passed as the length.
            float[] pointsInfo = new float[points.Count * 2];
            for (int i = 0; i < points.Count; i++)
            {
                pointsInfo[i * 2] = points[i].x;
                pointsInfo[i * 2 + 1] = points[i].y;
            }

            if (!CPDFNative.SetVertices(base.Page.PagePtr, base.AnnotPtr, pointsInfo, pointsInfo.Length))
            {
                return false;
            }

            // Stores the caller's list itself, so later edits to that list show in Points without
            // being written to the annotation.
            this.Points = points;
            return true;
        }

        /// <summary>
        /// 设置标注的区域
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public override bool SetRect(CRect rect)
        {
            if (!base.SetRect(rect)) { return false; }
            this.Rect = rect;
            return true;
        }

        /// <summary>
        /// 设置折线的线头和线尾点样式
        /// </summary>
        /// <param name="startType"></param>
        /// <param name="endType"></param>
        /// <returns></returns>
        public bool SetLineType(C_LINE_TYPE startType, C_LINE_TYPE endType)
        {
            // UNKNOWN is refused at either end before any native call, so the cached line types
            // never take that value.
            if (!IsValid() || startType == C_LINE_TYPE.LINETYPE_UNKNOWN || endType == C_LINE_TYPE.LINETYPE_UNKNOWN) { return false; }
            if (!CPDFNative.SetLineType(base.AnnotPtr, startType, endType)) { return false; }
            // The cached types change only after the native write succeeds, so on failure they
            // still show the previous pair.
            this.HeadLineType = startType;
            this.TailLineType = endType;
            return true;
        }

        /// <summary>
        /// 设置折线标注的线条颜色
        /// </summary>
        /// <param name="lineColor"></param>
        /// <returns></returns>
        public bool SetLineColor(byte[] lineColor)
        {
            if (!base.SetRGBColor(lineColor)) return false;

            this.LineColor = lineColor;
            return true;
        }

        /// <summary>
        /// 设置折线的背景颜色
        /// </summary>
        /// <param name="bgColor"></param>
        /// <returns></returns>
        public bool SetBgColor(byte[] bgColor)
        {
            if (!base.SetFilledRGBColor(bgColor)) return false;
            // When a fill is added for the first time, its opacity is set to the current
            // Transparency so the fill matches the line.
            if (!this.HasBgColor && !base.SetFilledTransparency(this.Transparency)) return false;
            this.BgColor = bgColor;
            this.HasBgColor = true;
            return true;
        }

        /// <summary>
        /// 设置折线标注的透明度
        /// </summary>
        /// <param name="transparency"></param>
        /// <returns></returns>
        public override bool SetTransparency(byte transparency)
        {
            if (!base.SetTransparency(transparency)) return false;

            // Fill opacity is kept in step only while a fill exists; without one, only the line
            // opacity changes.
            if (this.HasBgColor && !base.SetFilledTransparency(transparency)) return false;

            this.Transparency = transparency;
            return true;
        }

        public bool ClearBgColor()
        {
            if (!IsValid()) return false;
            // Returns true whenever the annotation is valid; the results of the two clear calls
            // are not used.
            base.ClearFilledRGBColor();
            base.ClearFilledTransparency();
            this.HasBgColor = false;
            // The placeholder goes back to white, the same value the constructor uses when there
            // is no fill.
            this.BgColor = new byte[3];
            this.BgColor[0] = 255;
            this.BgColor[1] = 255;
            this.BgColor[2] = 255;
            return true;
        }

        /// <summary>
        /// 设置折线的线宽
        /// </summary>
        /// <param name="lineWidth"></param>
        /// <returns></returns>
        public bool SetLineWidth(float lineWidth)
        {
            if (!base.SetBorderWidth(lineWidth)) { return false; }

            // The border style is written again with the new width plus the current style and dash
            // array, so the native border style carries the same width.
            if (!CPDFNative.SetAnnotBorderStyle(base.AnnotPtr, this.BorderStyle, lineWidth, this.Dash, this.Dash.Length)) { return false; }

            this.LineWidth = lineWidth;
            return true;
        }

        /// <summary>
        /// 设置边线样式
        /// </summary>
        /// <param name="bs"></param>
        /// <param name="dash"></param>
        /// <returns></returns>
        public bool SetBorderStyle(C_BORDER_STYLE bs, float[] dash)
        {
            // The width passed is the cached LineWidth; only the style and dash pattern change,
            // and Dash then refers to the caller's array.
            if (!CPDFNative.SetAnnotBorderStyle(base.AnnotPtr, bs, this.LineWidth, dash, dash.Length)) { return false; }

            this.BorderStyle = bs;
            this.Dash = dash;
            return true;
        }

        /// <summary>
        /// 是否是测量标注
        /// </summary>
        /// <returns></returns>
        public bool IsMersured()
        {
            if (!IsValid()) return false;
            return CPDFNative.IsMeasured(base.AnnotPtr);
        }

        /// <summary>
        /// 获取标注的 Perimeter 测量信息。
        /// </summary>
        /// <returns></returns>
        public CPDFPerimeterMeasure GetPerimeterMeasure()
        {
            if (!IsValid()) return null;

            // Later calls return the cached object until ReleaseAnnot clears it.
            if (this.perimeterMeasure != null)
            {
                return this.perimeterMeasure;
            }
            IntPtr ptr = CPDFNative.InitMeasure(base.AnnotPtr, CPDFMeasureType.CPDF_PERIMETER_MEASURE);

            // A failed init leaves the cache empty, so a later call tries again.
            if (ptr == IntPtr.Zero) return null;

            this.perimeterMeasure = new CPDFPerimeterMeasure(this, ptr);
            return this.perimeterMeasure;
        }
        public override void ReleaseAnnot()
        {
            base.ReleaseAnnot();
            // The measure is released after the base annotation, and the field is cleared so a
            // later request builds a new one.
            if (this.perimeterMeasure != null)
            {
                this.perimeterMeasure.Release();
                this.perimeterMeasure = null;
            }
        }
    }
}
