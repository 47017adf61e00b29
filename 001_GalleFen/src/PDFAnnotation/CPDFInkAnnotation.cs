/*
 * Wraps a native ink annotation made of one or more strokes of points. The constructor loads
 * paths, color, transparency, stroke width, bounding rect and border style into cached properties,
 * and each setter writes to native code before changing its cache. Stroke width and border style
 * share one native SetAnnotBorderStyle call, so each setter passes the other's cached value.
 * SetRect maps every cached stroke point from the old Rect into the new one and rewrites the whole
 * path.
 */
using GalleFen.Import;
using GalleFen.NativeMethod;
using GalleFen.PDFPage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace GalleFen.PDFAnnotation
{
    /// <summary>
    /// Ink (doodle) annotation.
    /// </summary>
    public class CPDFInkAnnotation : CPDFAnnotation
    {
        /// <summary>
        /// The paths of the doodle.
        /// </summary>
        public List<List<CPoint>> InkPath { get; private set; } = null;

        /// <summary>
        /// The doodle bounding box.
        /// </summary>
        public CRect Rect { get; private set; } = new CRect();

        /// <summary>
        /// Get or set the doodle path color.
        /// </summary>
        public byte[] InkColor { get; private set; } = null;

        /// <summary>
        /// Get or set the doodle transparency value.
        /// </summary>
        public byte Transparency { get; private set; } = 255;

        /// <summary>
        /// The stroke width of the doodle.
        /// </summary>
        public float Thickness { get; private set; } = 0;


        /// <summary>
        /// The doodle border style.
        /// </summary>
        public C_BORDER_STYLE BorderStyle { get; private set; } = C_BORDER_STYLE.BS_SOLID;

        /// <summary>
        /// The doodle dash pattern.
        /// </summary>
        public float[] Dash { get; private set; } = null;

       
        /// <summary>
        /// An invalid handle leaves InkPath and Dash null and the other properties at their
        /// defaults.
        /// </summary>
        internal CPDFInkAnnotation(CPDFPage page, IntPtr annotPtr) : base(page, annotPtr, C_ANNOTATION_TYPE.C_ANNOTATION_INK)
        {
            if (!IsValid()) {
                return;
            }
            GetInkPath();

            Transparency = GetTransparency();

            InkColor = GetRGBColor();

            Thickness = GetBorderWidth();

            Rect = GetRect();

            float width = 0;
            C_BORDER_STYLE bs = C_BORDER_STYLE.BS_SOLID;
            // The dash length is queried first so the array is sized before the native call fills
            // it; a length of 0 gives an empty array, not null.
            int len = CPDFNative.GetAnnotBorderStyleDashSize(AnnotPtr);
            this.Dash = new float[len];
            CPDFNative.GetAnnotBorderStyle(AnnotPtr, ref bs, ref width, Dash);
            // A style value outside the enum falls back to BS_SOLID.
            if (Enum.IsDefined(typeof(C_BORDER_STYLE), bs)) {
                this.BorderStyle = bs;
            } else {
                this.BorderStyle = C_BORDER_STYLE.BS_SOLID;
            }
        }

        /// <summary>
        /// Gets the display path of the doodle.
        /// </summary>
        private void GetInkPath()
        {
            // With zero paths InkPath stays null, not an empty list.
            int pathCount = CPDFNative.GetInkPathCount(AnnotPtr);
            if (pathCount == 0) {
                return;
            }
            InkPath = new List<List<CPoint>>();
            for (int i = 0; i < pathCount; i++) {
                int pointCount = CPDFNative.GetInkPointsCount(AnnotPtr, i);
                // Strokes with no points are skipped, so InkPath can hold fewer lists than
                // pathCount and its indices need not match native path indices.
                if (pointCount == 0) {
                    continue;
                }
                // An unmanaged buffer of pointCount CPoint structs receives the native points;
                // each is copied out at offset j times the struct size, and the buffer is freed
                // once the stroke is copied.
                IntPtr pointsPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CPoint)) * pointCount);
                CPDFNative.GetInkPoints(Page.PagePtr, AnnotPtr, i, pointsPtr);
                List<CPoint> pointList = new List<CPoint>();
                for (int j = 0; j < pointCount; j++) {
                    CPoint cPoint = (CPoint)Marshal.PtrToStructure(pointsPtr + j * Marshal.SizeOf(typeof(CPoint)), typeof(CPoint));
                    pointList.Add(cPoint);
                }
                InkPath.Add(pointList);
                Marshal.FreeHGlobal(pointsPtr);
            }
        }

        /// <summary>
        /// Set the path of the doodle.
        /// </summary>
        /// <param name="inkPath"></param>
        /// <returns></returns>
        public bool SetInkPath(List<List<CPoint>> inkPath)
        {
            // Null or empty input is rejected before any native call.
            if (!IsValid() || inkPath == null || inkPath.Count <= 0) {
                return false;
            }
            // Strokes are flattened into one float list with a per-stroke count, so strokes
            // [(0,0),(1,1)] and [(5,5)] give pointCounts {2,1} and endpoints {0,0,1,1,5,5}.
            List<float> endpoints = new List<float>();
            int[] pointCounts = new int[inkPath.Count];
            for (int i = 0; i < inkPath.Count; i++) {
                List<CPoint> pointList = inkPath[i];
                pointCounts[i] = pointList.Count;
                for (int j = 0; j < pointList.Count; j++) {
                    endpoints.Add(pointList[j].x);
                    endpoints.Add(pointList[j].y);
                }
            }
            if (!CPDFNative.SetInkPath(Page.PagePtr, AnnotPtr, pointCounts, pointCounts.Length, endpoints.ToArray())) {
                return false;
            }
            // The caller's list is stored as the cache.
            InkPath = inkPath;
            return true;
        }

        /// <summary>
        /// Set the doodle color.
        /// </summary>
        /// <param name="inkColor"></param>
        /// <returns></returns>
        public bool SetInkColor(byte[] inkColor)
        {
            // SetRGBColor in the base does the validation and native write; InkColor is set only
            // on success.
            if (!SetRGBColor(inkColor)) {
                return false;
            }
            this.InkColor = inkColor;
            return true;
        }

        /// <summary>
        /// Setting Annotation Transparency.
        /// </summary>
        /// <param name="transparency"></param>
        /// <returns></returns>
        public override bool SetTransparency(byte transparency)
        {
            if (!base.SetTransparency(transparency)) {
                return false;
            }
            Transparency = transparency;
            return true;
        }

        /// <summary>
        /// Setting the stroke width of the doodle.
        /// </summary>
        /// <param name="thickness"></param>
        /// <returns></returns>
        public bool SetThickness(float thickness)
        {
            // The width is set twice, once as border width and once inside the border style
            // together with the cached style and Dash; if the second call fails the first has
            // already been applied while Thickness stays unchanged.
            if (!SetBorderWidth(thickness)) {
                return false;
            }
            if (!CPDFNative.SetAnnotBorderStyle(this.AnnotPtr, this.BorderStyle, thickness, Dash, Dash.Length)) {
                return false;
            }
            this.Thickness = thickness;
            return true;
        }
        
        /// <summary>
        /// Setting Annotation Position.
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public override bool SetRect(CRect rect)
        {
            // The base rect is changed first, so a false return for a missing path comes after the
            // native rect was already updated.
            if (!base.SetRect(rect)) {
                return false;
            }
            if (this.InkPath == null || this.InkPath.Count <= 0) {
                return false;
            }
            // Scale factors map the old box onto the new one: old left 0 and width 100, new left
            // 50 and width 200 give scale_x 2, so x 10 becomes (10-0)*2+50 = 70. A zero old width
            // or height yields infinity or NaN from float division rather than an exception.
            float scale_x = rect.width() / Rect.width();
            float scale_y = rect.height() / Rect.height();
            List<float> endpoints = new List<float>();
            int[] pointCounts = new int[InkPath.Count];
            List<List<CPoint>> new_activePoints = new List<List<CPoint>>();
            for (int i = 0; i < InkPath.Count; i++) {
                List<CPoint> pointList = InkPath[i];
                List<CPoint> new_activePointList = new List<CPoint>();
                pointCounts[i] = pointList.Count;
                for (int j = 0; j < pointList.Count; j++) {
                    CPoint point = new CPoint();
                    point.x = (pointList[j].x - Rect.left) * scale_x + rect.left;
                    // y is anchored at bottom, just as x is anchored at left.
                    point.y = (pointList[j].y - Rect.bottom) * scale_y + rect.bottom;
                    new_activePointList.Add(point);
                    endpoints.Add(point.x);
                    endpoints.Add(point.y);
                }
                new_activePoints.Add(new_activePointList);
            }

            if (!CPDFNative.SetInkPath(Page.PagePtr, AnnotPtr, pointCounts, pointCounts.Length, endpoints.ToArray())) {
                return false;
            }

            // Rect and InkPath are replaced only after the rescaled path is accepted natively.
            this.Rect = rect;
            this.InkPath = new_activePoints;
           
            return true;
        }

        /// <summary>
        /// Sets only the native rect; unlike SetRect it changes neither the cached Rect nor the
        /// stroke points.
        /// </summary>
        public bool SetInkRect(CRect rect)
        {
            return CPDFNative.SetAnnotRect(Page.PagePtr, AnnotPtr, rect);
        }


        /// <summary>
        /// Setting the Annotation Border Style.
        /// </summary>
        /// <param name="bs"></param>
        /// <param name="dash"></param>
        /// <returns></returns>
        public bool SetBorderStyle(C_BORDER_STYLE bs, float[] dash)
        {
            // dash must be non-null because its Length is read; the cached Thickness is resent as
            // the width, and the caller's array is stored as Dash.
            if (!CPDFNative.SetAnnotBorderStyle(this.AnnotPtr, bs, this.Thickness, dash, dash.Length)) {
                return false;
            }
            this.BorderStyle = bs;
            this.Dash = dash;
            return true;
        }

    }
}
