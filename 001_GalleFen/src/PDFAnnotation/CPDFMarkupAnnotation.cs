/*
 * Base for text markup annotations such as highlights. The constructor reads the native quad
 * points, turning each group of four points into a rectangle, and caches transparency, color and
 * bounding rect. SetQuardRects goes the other way: it expands each rectangle into four corner
 * points, computes their union as the new bounding rect, and writes the rect before the quad
 * points.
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
    /// Base class of text markup annotations.
    /// </summary>
    public class CPDFMarkupAnnotation : CPDFAnnotation
    {
        /// <summary>
        /// Markup Annotation Color.
        /// </summary>
        public byte[] Color { get; private set; } = null;

        /// <summary>
        /// Cached transparency, updated by the SetTransparency override only after the base call
        /// succeeds.
        /// </summary>
        public byte Transparency { get; private set; } = 255;

        /// <summary>
        /// highlight location list.
        /// </summary>
        public List<CRect> QuardRects { get; private set; } = null;

        /// <summary>
        /// Bounding rect, read in the constructor and replaced when SetQuardRects succeeds.
        /// </summary>
        public CRect Rect { get; private set; } = new CRect();

        /// <summary>
        /// Subclasses pass their own annotation type; an invalid handle leaves QuardRects and Color
        /// null.
        /// </summary>
        protected CPDFMarkupAnnotation(CPDFPage page, IntPtr annotPtr, C_ANNOTATION_TYPE type) : base(page, annotPtr, type)
        {
            if (!IsValid()) {
                return;
            }

            GetQuardRects();

            Transparency = GetTransparency();

            Color = GetRGBColor();

            Rect = GetRect();
        }

        private void GetQuardRects()
        {
            // count is a number of points, not rectangles; zero leaves QuardRects null.
            int count = CPDFNative.GetQuadPointsCount(AnnotPtr);
            if (count == 0) {
                return;
            }
            List<CPoint> pointList = new List<CPoint>();
            IntPtr pointsPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CPoint)) * count);
            CPDFNative.GetQuadPoints(Page.PagePtr, AnnotPtr, pointsPtr);
            for (int i = 0; i < count; i++) {
                CPoint cPoint = (CPoint)Marshal.PtrToStructure(pointsPtr + i * Marshal.SizeOf(typeof(CPoint)), typeof(CPoint));
                pointList.Add(cPoint);
            }
            QuardRects = new List<CRect>();
            // Only the first and fourth point of each group of four are used as opposite corners,
            // and leftover points when count isn't a multiple of 4 are ignored.
            for (int i = 0; i < count / 4; i++) {
                float left = Math.Min(pointList[i * 4].x, pointList[i * 4 + 3].x);
                float right = Math.Max(pointList[i * 4].x, pointList[i * 4 + 3].x);
                // The smaller y goes into top and the larger into bottom, and they reach the
                // constructor in the order left, bottom, right, top; for y values 700 and 680, top
                // is 680 and bottom 700.
                float top = Math.Min(pointList[i * 4].y, pointList[i * 4 + 3].y);
                float bottom = Math.Max(pointList[i * 4].y, pointList[i * 4 + 3].y);
                CRect rect = new CRect(left, bottom, right, top);
                QuardRects.Add(rect);
            }
            Marshal.FreeHGlobal(pointsPtr);
        }

        public bool SetQuardRects(List<CRect> rects)
        {
            // Null or empty input is rejected; rects[0] seeds the union below.
            if(!IsValid()||rects==null||rects.Count<=0) {
                return false;
            }
            List<float> endpoints = new List<float>();
            System.Windows.Rect newRect = new System.Windows.Rect(rects[0].left, rects[0].top, 0, 0);
            for (int i = 0; i < rects.Count; i++) {
                // Each rectangle becomes eight floats, the points (left,bottom), (right,bottom),
                // (left,top), (right,top).
                endpoints.Add(rects[i].left);
                endpoints.Add(rects[i].bottom);
                endpoints.Add(rects[i].right);
                endpoints.Add(rects[i].bottom);
                endpoints.Add(rects[i].left);
                endpoints.Add(rects[i].top);
                endpoints.Add(rects[i].right);
                endpoints.Add(rects[i].top);

                // The union grows from a zero-size box at the first rect's corner: rects 10,20 to
                // 30,40 and 5,50 to 15,60 (left,top to right,bottom) give X 5, Y 20, width 25,
                // height 40.
                newRect.Union(new System.Windows.Point(rects[i].left, rects[i].top));
                newRect.Union(new System.Windows.Point(rects[i].right, rects[i].bottom));
            }
            // Continuing that example gives CRect(5, 60, 30, 20), with the union's far y first and
            // its X first.
            CRect rect = new CRect((float)newRect.X, (float)(newRect.Y + newRect.Height), (float)(newRect.X + newRect.Width), (float)(newRect.Y));
            // The rect is set before the quad points, so a failure in SetQuadPoints leaves the new
            // native rect already in place.
            if (!SetRect(rect)) {
                return false;
            }
            if(!CPDFNative.SetQuadPoints(Page.PagePtr, AnnotPtr, endpoints.ToArray(), endpoints.Count)) {
                return false;
            }
            this.Rect = rect;
            // A new list is built, so QuardRects isn't the caller's list object.
            this.QuardRects = new List<CRect>();
            foreach (CRect temp in rects) {
                QuardRects.Add(temp);
            }
            return true;
        }

        /// <summary>
        /// SetRGBColor does the validation and native write; Color is set only on success.
        /// </summary>
        public bool SetColor(byte[] color)
        {
            if (!SetRGBColor(color)) {
                return false;
            }
            this.Color = color;
            return true;
        }

        /// <summary>
        /// Setting Annotation Transparency.
        /// </summary>
        /// <param name="transparency"></param>
        /// <returns></returns>
        public override bool SetTransparency(byte transparency)
        {
            // Transparency is cached only after the base call succeeds.
            if (!base.SetTransparency(transparency)) {
                return false;
            }
            Transparency = transparency;
            return true;
        }
    }
}
