/*
 * Wraps a native polygon annotation and keeps a managed copy of its colours, opacity, border,
 * vertices and rectangle. The constructor reads each property once from the native handle, and
 * every setter writes to the native side first and updates the cached property only when that call
 * succeeds, so the cache shows the last successful write. Vertices come back through a callback
 * that appends to Points. Area and perimeter are computed from the cached Points alone. The
 * area-measure object is created on first request, cached, and released together with the
 * annotation in ReleaseAnnot.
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
    public class CPDFPolygonAnnotation : CPDFAnnotation
    {
        public byte[] LineColor { get; private set; }
        /// <summary>
        /// When the annotation has no fill, this holds white (255,255,255) as a placeholder and
        /// HasBgColor is false, so check HasBgColor before treating this as a real fill.
        /// </summary>
        public byte[] BgColor { get; private set; }
        /// <summary>
        /// A byte from 0 to 255; wherever it is applied to the fill it is divided by 255, so 51
        /// becomes 0.2.
        /// </summary>
        public byte Transparency { get; private set; }
        public bool HasBgColor { get; private set; }
        public float LineWidth { get; private set; }
        public C_BORDER_STYLE BorderStyle { get; private set; }
        public float[] Dash { get; private set; }
        /// <summary>
        /// Vertex order matters: GetMeasureValue treats consecutive entries as edges and joins the
        /// last entry back to the first.
        /// </summary>
        public List<CPoint> Points { get; private set; }
        public CRect Rect { get; private set; }
        /// <summary>
        /// Held in a field so the delegate whose function pointer goes to native code stays
        /// reachable for as long as this object does.
        /// </summary>
        private Import.PointsCallback callback;
        /// <summary>
        /// Cache filled by GetAreaMeasure and cleared by ReleaseAnnot.
        /// </summary>
        private CPDFAreaMeasure areaMeasure;
        internal CPDFPolygonAnnotation(PDFPage.CPDFPage page, IntPtr annotPtr) : base(page, annotPtr, C_ANNOTATION_TYPE.C_ANNOTATION_POLYGON)
        {
            // For an invalid handle, every property keeps its default value (null arrays and list,
            // zero numbers).
            if (!IsValid()) return;

            this.Transparency = base.GetTransparency();

            this.LineColor = base.GetRGBColor();

            byte[] bgColor = new byte[3];
            // The three-byte buffer is filled by the native read, and the return value says
            // whether a fill colour exists.
            this.HasBgColor = base.GetFilledRGBColor(ref bgColor);
            if (this.HasBgColor)
            {
                this.BgColor = bgColor;
            }
            else
            {
                this.BgColor = new byte[3];
                this.BgColor[0] = 255;
                this.BgColor[1] = 255;
                this.BgColor[2] = 255;

            }

            this.LineWidth = base.GetBorderWidth();


            float borderWidth = 0;
            var style = C_BORDER_STYLE.BS_SOLID;
            // The dash count is read first so the array passed next has room for the native call
            // to fill it.
            int dashCount = CPDFNative.GetAnnotBorderStyleDashSize(base.AnnotPtr);
            this.Dash = new float[dashCount];
            CPDFNative.GetAnnotBorderStyle(base.AnnotPtr, ref style, ref borderWidth, this.Dash);
            // A style value outside the enum falls back to solid rather than being stored as an
            // unnamed value.
            if (Enum.IsDefined(typeof(C_BORDER_STYLE), style))
            {
                this.BorderStyle = style;
            }
            else
            {
                this.BorderStyle = C_BORDER_STYLE.BS_SOLID;
            }


            // Points must exist before GetVertices runs, because the callback appends to it.
            this.Points = new List<CPoint>();
            this.callback = new Import.PointsCallback(this.GetPoints);
            CPDFNative.GetVertices(base.Page.PagePtr, base.AnnotPtr, Marshal.GetFunctionPointerForDelegate(callback));

            this.Rect = GetRect();
        }
        /// <summary>
        /// Callback target: each point it receives is appended, so Points ends up in the order the
        /// points are reported.
        /// </summary>
        void GetPoints(CPoint point)
        {
            this.Points.Add(point);
        }

        /// <summary>
        /// 设置边界形状的坐标点
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public bool SetPoints(List<CPoint> points)
        {
            if (!IsValid()) return false;
            // Flattens the vertices to x,y pairs, so [(1,2),(3,4)] becomes [1,2,3,4], and the
            // length passed is the float count (4), not the point count.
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

            // Keeps a reference to the caller's list, not a copy, so later edits to that list show
            // in Points without reaching the native annotation.
            this.Points = points;
            return true;
        }

        public override bool SetRect(CRect rect)
        {
            if (!base.SetRect(rect)) { return false; }
            this.Rect = rect;
            return true;
        }

        public bool SetLineColor(byte[] lineColor)
        {
            if (!base.SetRGBColor(lineColor)) return false;

            this.LineColor = lineColor;
            return true;
        }

        public bool SetBgColor(byte[] bgColor)
        {
            if (!base.SetFilledRGBColor(bgColor)) return false;
            // If there was no fill before, the fill's opacity is also set to the current
            // Transparency so the new fill matches the stroke, e.g. 255 becomes 1.0.
            if (!this.HasBgColor && !CPDFNative.SetPolygonFilledTransparency(base.AnnotPtr, this.Transparency / 255.0f)) return false;
            this.BgColor = bgColor;
            this.HasBgColor = true;
            return true;
        }

        public override bool SetTransparency(byte transparency)
        {
            if (!base.SetTransparency(transparency)) return false;

            // Fill opacity is updated only when a fill exists; otherwise only the stroke opacity
            // changes.
            if (this.HasBgColor && !CPDFNative.SetPolygonFilledTransparency(base.AnnotPtr, transparency / 255.0f)) return false;

            this.Transparency = transparency;
            return true;
        }

        public bool ClearBgColor()
        {
            if (!IsValid()) return false;
            // Returns true whenever the annotation is valid; the results of the two clear calls do
            // not change the outcome.
            base.ClearFilledRGBColor();
            CPDFNative.ClearPolygonFilledTransparency(base.AnnotPtr);
            this.HasBgColor = false;
            this.BgColor = new byte[3];
            this.BgColor[0] = 255;
            this.BgColor[1] = 255;
            this.BgColor[2] = 255;
            return true;
        }

        public bool SetLineWidth(float lineWidth)
        {
            if (!base.SetBorderWidth(lineWidth)) { return false; }

            // The border style is written again with the new width and the current style and dash
            // pattern, so both native width values agree.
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
            // Keeps the current LineWidth; only the style and dash array, which becomes the
            // caller's array, change.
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
        /// 获取标注的 Area 测量信息。
        /// </summary>
        /// <returns></returns>
        public CPDFAreaMeasure GetAreaMeasure()
        {
            if (!IsValid()) return null;

            // Repeated calls return the same cached object until ReleaseAnnot clears it.
            if (this.areaMeasure != null)
            {
                return this.areaMeasure;
            }
            IntPtr ptr = CPDFNative.InitMeasure(base.AnnotPtr, CPDFMeasureType.CPDF_AREA_MEASURE);

            // A failed init is not cached, so the next call tries again.
            if (ptr == IntPtr.Zero) return null;

            this.areaMeasure = new CPDFAreaMeasure(this, ptr);
            return this.areaMeasure;
        }

        public double GetMeasureValue(CPDFCaptionType type)
        {
            // Shoelace formula: each vertex's y times the x of its previous vertex minus the x of
            // its next, wrapping at both ends. For the square (0,0),(2,0),(2,2),(0,2) the terms
            // are 0, 0, 2*(2-0)=4 and 2*(2-0)=4, so the sum is 8 and the area is 4. Abs makes the
            // result independent of winding direction.
            if (type == CPDFCaptionType.CPDF_CAPTION_AREA)
            {
                int num = this.Points.Count;
                // Fewer than three vertices enclose no area, so the result is 0.
                if (num < 3)
                {
                    return 0;
                }
                double area = this.Points[0].y * (this.Points[num - 1].x - this.Points[1].x);
                for (int i = 1; i < num; i++)
                {
                    area += this.Points[i].y * (this.Points[i - 1].x - this.Points[(i + 1) % num].x);
                }
                return Math.Abs(area / 2);
            }
            else if (type == CPDFCaptionType.CPDF_CAPTION_LENGTH)
            {
                // Sums each edge, then adds the closing edge from the last vertex back to the
                // first. For (0,0),(3,0),(3,4) that is 3 + 4 + 5 = 12.
                double length = 0;
                for (int i = 0; i < this.Points.Count - 1; i++)
                {
                    Point start = new Point(this.Points[i].x, this.Points[i].y);
                    Point end = new Point(this.Points[i + 1].x, this.Points[i + 1].y);
                    Vector l = end - start;
                    length += l.Length;
                }
                Point start1 = new Point(this.Points[this.Points.Count - 1].x, this.Points[this.Points.Count - 1].y);
                Point end1 = new Point(this.Points[0].x, this.Points[0].y);
                Vector l1 = end1 - start1;
                length += l1.Length;
                return length;

            }
            // Any other caption type gives 0.
            return 0;
        }

        public override void ReleaseAnnot()
        {
            base.ReleaseAnnot();
            // The measure is released after the annotation, and the cache is cleared so a later
            // GetAreaMeasure call would create a new one.
            if (this.areaMeasure != null)
            {
                this.areaMeasure.Release();
                this.areaMeasure = null;
            }
        }
    }
}
