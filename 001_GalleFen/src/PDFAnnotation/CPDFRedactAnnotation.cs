/*
 * Wraps one native redaction annotation handle: the constructor reads its rectangle, overlay text,
 * border width, alignment, font appearance, text, outline and fill colours and quad rectangles
 * once into cached properties. Each setter follows the same order: check IsValid and the argument,
 * write the value through CPDFNative or the base class, and overwrite the cached property only on
 * success, so a failed call leaves the cache unchanged. Colours are held here as three bytes in
 * 0–255 but cross the native boundary as floats in 0–1. ApplyRedaction passes the handle to the
 * native redaction call.
 */
using GalleFen.Import;
using GalleFen.NativeMethod;
using GalleFen.PDFPage;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace GalleFen.PDFAnnotation
{
    /// <summary>
    /// 编辑标记
    /// </summary>
    public class CPDFRedactAnnotation : CPDFAnnotation
    {

        /// <summary>
        /// 标记区域
        /// </summary>
        public List<CRect> QuardRects { get; private set; }

        /// <summary>
        /// 文本样式
        /// </summary>
        public CTextAttribute TextDa { get; private set; }

        /// <summary>
        /// 文本对齐方式
        /// </summary>
        public C_TEXT_ALIGNMENT TextAlignment { get; private set; }

        /// <summary>
        /// 标记颜色
        /// </summary>
        public byte[] OutlineColor { get; private set; }

        /// <summary>
        /// 标记的填充颜色
        /// </summary>
        public byte[] FillColor { get; private set; }

        /// <summary>
        /// 标记区域的边 宽
        /// </summary>
        public float BorderWidth { get; private set; }


        /// <summary>
        /// 标注覆盖文本
        /// </summary>
        public string OverlayText { get; private set; }

        /// <summary>
        /// 标注区域
        /// </summary>
        public CRect Rect { get; private set; }

        /// <summary>
        /// If the base reports the handle invalid, the constructor returns at once and every
        /// property keeps its default value (null lists, arrays and strings, zero width).
        /// </summary>
        internal CPDFRedactAnnotation(PDFPage.CPDFPage page, IntPtr annotPtr) : base(page, annotPtr, C_ANNOTATION_TYPE.C_ANNOTATION_REDACT)
        {
            if (!IsValid()) return;

            // 14 is the fallback size; GetAnnotFontDa may overwrite it through the ref argument.
            float fontSize = 14;
            float[] fontColor = new float[3];
            float[] outlineColor = new float[3];
            float[] fillColor = new float[3];
            float[] textColor = new float[3];

            this.Rect = GetRect();

            this.OverlayText = CPDFNative.GetOverLayText(annotPtr);

            this.BorderWidth = GetBorderWidth();

            this.TextAlignment = CPDFNative.GetTextAlignment(annotPtr);

            this.TextDa = new CTextAttribute();
            this.TextDa.FontName = CPDFNative.GetAnnotFontDa(annotPtr, ref fontSize, fontColor);
            // A NaN, zero or negative size from the native call is replaced by 14, so a reported
            // -1 ends up as 14.
            if (float.IsNaN(fontSize) || fontSize <= 0)
            {
                this.TextDa.FontSize = 14;
            }
            else
            {
                this.TextDa.FontSize = fontSize;
            }

            // Any channel equal to the sentinel compared below is set to 1, which becomes 255
            // after scaling.
            CPDFNative.GetROTextColor(annotPtr, textColor);
            for (int i = 0; i < 3; i++)
            {
                if (textColor[i] == 4.2949673E+09f)
                {
                    textColor[i] = 1;
                }
            }
            // Each channel is scaled from 0–1 to 0–255 with Math.Round, which rounds halves to
            // even: 0.5 gives 127.5 and then 128.
            this.TextDa.FontColor = new byte[3];
            this.TextDa.FontColor[0] = (byte)Math.Round(textColor[0] * 255);
            this.TextDa.FontColor[1] = (byte)Math.Round(textColor[1] * 255);
            this.TextDa.FontColor[2] = (byte)Math.Round(textColor[2] * 255);


            // Outline colour gets the same sentinel replacement and scaling as the text colour.
            CPDFNative.GetOCColor(annotPtr, outlineColor);
            for (int i = 0; i < 3; i++)
            {
                if (outlineColor[i] == 4.2949673E+09f)
                {
                    outlineColor[i] = 1;
                }
            }
            this.OutlineColor = new byte[3];
            this.OutlineColor[0] = (byte)Math.Round(outlineColor[0] * 255);
            this.OutlineColor[1] = (byte)Math.Round(outlineColor[1] * 255);
            this.OutlineColor[2] = (byte)Math.Round(outlineColor[2] * 255);

            // Fill colour is handled the same way as the outline and text colours.
            CPDFNative.GetAnnotFilledRGBColor(annotPtr, fillColor);
            for (int i = 0; i < 3; i++)
            {
                if (fillColor[i] == 4.2949673E+09f)
                {
                    fillColor[i] = 1;
                }
            }
            this.FillColor = new byte[3];
            this.FillColor[0] = (byte)Math.Round(fillColor[0] * 255);
            this.FillColor[1] = (byte)Math.Round(fillColor[1] * 255);
            this.FillColor[2] = (byte)Math.Round(fillColor[2] * 255);

            // Quad rectangles are read last; when the annotation has no quad points, QuardRects
            // stays null.
            GetQuardRects();
        }

        /// <summary>
        /// Copies the native quad points into a temporary unmanaged buffer, then reduces each group
        /// of four points to one axis-aligned rectangle.
        /// </summary>
        private void GetQuardRects()
        {
            int count = CPDFNative.GetQuadPointsCount(base.AnnotPtr);
            if (count == 0)
            {
                return;
            }
            List<CPoint> points = new List<CPoint>();
            // The buffer holds count CPoint structures and is freed at the end of the method.
            IntPtr unmanagedPointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CPoint)) * count);

            // The native call needs the page pointer as well as the annotation pointer.
            CPDFNative.GetQuadPoints(this.Page.PagePtr, base.AnnotPtr, unmanagedPointer);
            for (int i = 0; i < count; i++)
            {
                // Each point is read at an offset of i times the marshalled size of CPoint.
                CPoint point = (CPoint)Marshal.PtrToStructure(unmanagedPointer + (i * Marshal.SizeOf(typeof(CPoint))), typeof(CPoint));
                points.Add(point);
            }
            this.QuardRects = new List<CRect>();
            // Only whole groups of four become rectangles; if count is not a multiple of four, the
            // leftover points are ignored.
            for (int i = 0; i < count / 4; i++)
            {
                // Only the first and fourth point of each group are used, and min/max makes their
                // order irrelevant: points (10,20) and (30,40) give left 10, right 30, bottom 20,
                // top 40.
                float left = Math.Min(points[i * 4].x, points[i * 4 + 3].x);
                float right = Math.Max(points[i * 4].x, points[i * 4 + 3].x);
                float bottom = Math.Min(points[i * 4].y, points[i * 4 + 3].y);
                float top = Math.Max(points[i * 4].y, points[i * 4 + 3].y);
                CRect rect = new CRect(left, top, right, bottom);
                this.QuardRects.Add(rect);
            }
            Marshal.FreeHGlobal(unmanagedPointer);

        }

        /// <summary>
        /// 设置可编辑区域
        /// </summary>
        /// <param name="rects">PDFlib 坐标系，设置rect的右下角</param>
        /// <returns></returns>
        public bool SetQuardRects(List<CRect> rects)
        {
            // A null or empty list is rejected before any native state is touched.
            if (!IsValid() || rects == null || rects.Count <= 0)
            {
                return false;
            }
            // Each rect expands to eight floats in the order bottom-left, bottom-right, top-left,
            // top-right; left 10, bottom 20, right 30, top 40 gives 10,20,30,20,10,40,30,40.
            List<float> quads = new List<float>();
            for (int i = 0; i < rects.Count; i++)
            {
                quads.Add(rects[i].left);
                quads.Add(rects[i].bottom);
                quads.Add(rects[i].right);
                quads.Add(rects[i].bottom);
                quads.Add(rects[i].left);
                quads.Add(rects[i].top);
                quads.Add(rects[i].right);
                quads.Add(rects[i].top);
            }
            // The count passed is the number of floats, eight per rectangle.
            if (!CPDFNative.SetQuadPoints(base.Page.PagePtr, base.AnnotPtr, quads.ToArray(), quads.Count))
            {
                return false;
            }
            // A new list is built, so later adding to or removing from the caller's list does not
            // change the cached QuardRects.
            this.QuardRects = new List<CRect>();
            foreach (CRect rect in rects)
            {
                this.QuardRects.Add(rect);
            }
            return true;
        }

        /// <summary>
        /// 设置文本样式
        /// </summary>
        /// <param name="textDa"></param>
        /// <returns></returns>
        public bool SetTextDa(CTextAttribute textDa)
        {
            if (!IsValid() || textDa == null) { return false; }
            // FontColor must hold at least three entries; each is divided by 255, so 255 becomes
            // 1.0 and 128 about 0.502.
            float[] fontColor = new float[3];
            fontColor[0] = textDa.FontColor[0] / 255.0f;
            fontColor[1] = textDa.FontColor[1] / 255.0f;
            fontColor[2] = textDa.FontColor[2] / 255.0f;
            if (!CPDFNative.SetAnnotFontDa(base.AnnotPtr, textDa.FontName, textDa.FontSize, fontColor)) { return false; }
            // The caller's instance itself is cached, so later edits to it change TextDa without
            // reaching the native annotation.
            this.TextDa = textDa;

            return true;
        }

        /// <summary>
        /// 设置文本的对齐格式
        /// </summary>
        /// <param name="alignment"></param>
        /// <returns></returns>
        public bool SetTextAlignment(C_TEXT_ALIGNMENT alignment)
        {
            // ALIGNMENT_UNKNOW is refused along with an invalid handle.
            if (!IsValid() || alignment == C_TEXT_ALIGNMENT.ALIGNMENT_UNKNOW) { return false; }
            if (!CPDFNative.SetTextAlignment(base.AnnotPtr, alignment)) { return false; }
            this.TextAlignment = alignment;
            return true;
        }

        /// <summary>
        /// 设置标记的边框
        /// </summary>
        /// <param name="borderWidth"></param>
        /// <returns></returns>
        public override bool SetBorderWidth(float borderWidth)
        {
            // The base class performs the native write; the cached width changes only if that
            // write succeeds.
            if (!base.SetBorderWidth(borderWidth)) return false;
            this.BorderWidth = borderWidth;
            return true;
        }

        /// <summary>
        /// 设置标记颜色
        /// </summary>
        /// <param name="outlineColor"></param>
        /// <returns></returns>
        public bool SetOutlineColor(byte[] outlineColor)
        {
            // The array needs at least three entries; only the first three are converted and sent.
            if (!IsValid() || outlineColor == null) { return false; }
            float[] color = new float[3];
            color[0] = outlineColor[0] / 255.0f;
            color[1] = outlineColor[1] / 255.0f;
            color[2] = outlineColor[2] / 255.0f;
            // The native setter takes the three channels as separate floats in 0–1.
            if (!CPDFNative.SetOCColor(base.AnnotPtr, color[0], color[1], color[2])) { return false; }
            // The caller's array is cached as is, not copied.
            this.OutlineColor = outlineColor;
            return true;
        }

        /// <summary>
        /// 清除标记颜色
        /// </summary>
        /// <returns></returns>
        public bool ClearOutlineColor()
        {
            if (!IsValid()) { return false; }
            if (!CPDFNative.ClearOCColor(base.AnnotPtr)) { return false; }
            // After clearing, the cache reads 0,0,0, the same bytes as black.
            this.OutlineColor = new byte[3];
            return true;
        }

        /// <summary>
        /// 设置标记背景色
        /// </summary>
        /// <param name="fillColor"></param>
        /// <returns></returns>
        public bool SetFillColor(byte[] fillColor)
        {
            if (!IsValid() || fillColor == null) return false;
            float[] color = new float[3];
            color[0] = fillColor[0] / 255.0f;
            color[1] = fillColor[1] / 255.0f;
            color[2] = fillColor[2] / 255.0f;
            if (!CPDFNative.SetAnnotFilledRGBColor(base.AnnotPtr, color[0], color[1], color[2])) { return false; }
            this.FillColor = fillColor;
            return true;

        }

        /// <summary>
        /// 清除标记背景色
        /// </summary>
        /// <returns></returns>
        public bool ClearFillColor()
        {
            // Clearing goes through the inherited ClearFilledRGBColor; on success the cached fill
            // becomes three zero bytes.
            if (!ClearFilledRGBColor()) { return false; }
            this.FillColor = new byte[3];
            return true;
        }

        /// <summary>
        /// 设置overlayText
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public bool SetOverlayText(string text)
        {
            // Null is rejected, but an empty string is passed through to the native setter.
            if (!IsValid() || text == null) { return false; }
            if (!CPDFNative.SetOverLayText(base.AnnotPtr, text)) { return false; }
            this.OverlayText = text;
            return true;
        }

        /// <summary>
        /// Overrides the base setter so the cached Rect stays in step with the native rectangle
        /// after a successful write.
        /// </summary>
        public override bool SetRect(CRect rect)
        {
            if (!base.SetRect(rect)) {  return false; }
            this.Rect = rect;
            return true;
        }

        /// <summary>
        /// 应用标记矩形中的所有文本替换。
        /// </summary>
        /// <returns></returns>
        public bool ApplyRedaction()
        {
            // An invalid handle returns false without calling the native layer.
            if (!IsValid())
            {
                return false;
            }
            // The native result is returned directly, and no cached property is changed here.
            return CPDFNative.ApplyRedaction(base.AnnotPtr);
        }
    }
}
