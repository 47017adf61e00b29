/*
 * Wraps a native free-text annotation handle. The constructor reads its state once into cached
 * properties, and each setter calls a CPDFNative function first, updating the cache only when that
 * call returns true, so a failed call leaves the cached value unchanged. Font name, size, color,
 * alignment and content are written together by one SetFreeText call, so SetFreetextDa,
 * SetFreetextAlignment and SetContent each resend the cached values of the other fields alongside
 * the new one. Colors are kept as three bytes and converted to 0–1 floats for the native side.
 * Callout points are fetched on first request through a native callback that appends into a list.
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
    /// Free text annotation.
    /// </summary>
    public class CPDFFreeTextAnnotation : CPDFAnnotation
    {
        /// <summary>
        /// The text style.
        /// </summary>
        public CTextAttribute FreeTextDa { get; private set; } = null;

        /// <summary>
        /// The text alignment style.
        /// </summary>
        public C_TEXT_ALIGNMENT Alignment { get; private set; } = C_TEXT_ALIGNMENT.ALIGNMENT_UNKNOW;

        /// <summary>
        /// Read from the native side in the constructor and changed only by SetIntenSion when the
        /// native call succeeds.
        /// </summary>
        internal C_TEXT_INTENSION Intension { get; private set; } = C_TEXT_INTENSION.FREETEXT_INTENSION_UNKNOWN;

        /// <summary>
        /// When the intension property is C_ANNOTATION_FREETEXT_CALLOUT, it represents the points array.
        /// </summary>
        private List<CPoint> calloutPointList = null;

        /// <summary>
        /// When the intension property is C_ANNOTATION_FREETEXT_CALLOUT, it represents the points array's callback.
        /// </summary>
        PointsCallback callback = null;

        /// <summary>
        /// The text border color.
        /// </summary>
        public byte[] LineColor { get; private set; } = null;

        /// <summary>
        /// The text background color.
        /// </summary>
        public byte[] BgColor { get; private set; } = null;

        /// <summary>
        /// The text transparency.
        /// </summary>
        public byte Transparency { get; private set; } = 255;

        /// <summary>
        /// The text background color has been set.
        /// </summary>
        public bool HasBgColor { get; private set; } = false;
        /// <summary>
        /// The text line width.
        /// </summary>
        public float LineWidth { get; private set; } = 0f;

        /// <summary>
        /// The text content bounding box.
        /// </summary>
        public CRect Rect { get; private set; } = new CRect();

        /// <summary>
        /// The text content.
        /// </summary>
        public string Content { get; private set; } = null;

        /// <summary>
        /// If the base reports the handle invalid, construction stops early and every property
        /// keeps its initializer, so FreeTextDa, LineColor and BgColor stay null.
        /// </summary>
        internal CPDFFreeTextAnnotation(CPDFPage page, IntPtr annotPtr) : base(page, annotPtr, C_ANNOTATION_TYPE.C_ANNOTATION_FREETEXT)
        {
            if (!IsValid()) {
                return;
            }
            // These starting values are passed by ref or filled by the native getters below, and
            // each color array needs three entries because indices 0 to 2 are read afterwards.
            float fontsize = 14.0f;
            float[] fontColor = new float[3];
            float[] borderColor = new float[3];
            float[] bgColor = new float[3];
            C_TEXT_ALIGNMENT alignment = C_TEXT_ALIGNMENT.ALIGNMENT_LEFT;
            Rect = GetRect();

            Intension = CPDFNative.GetFreeTextIntension(AnnotPtr);
            Content = CPDFNative.GetFreeTextContent(AnnotPtr);

            LineWidth = GetBorderWidth();

            Transparency = GetTransparency();

            FreeTextDa = new CTextAttribute();
            FreeTextDa.FontName = CPDFNative.GetFreeTextFont(AnnotPtr, ref fontsize, fontColor, ref alignment);

            // A NaN, zero or negative size falls back to 14, so for example -3 or 0 becomes 14.
            if (float.IsNaN(fontsize) || fontsize <= 0) {
                FreeTextDa.FontSize = 14;
            } else {
                FreeTextDa.FontSize = fontsize;
            }

            // A component equal to this exact value is replaced by 1, which scales to 255 below.
            for(int i = 0; i < 3; i++) {
                if (fontColor[i] == 4.2949673E+09F) {
                    fontColor[i] = 1;
                }
            }
            // Each 0–1 float is scaled to a byte with Math.Round, which rounds halves to even, so
            // 0.5 gives 127.5 and then 128.
            FreeTextDa.FontColor = new byte[3];
            FreeTextDa.FontColor[0] = (byte)Math.Round(fontColor[0] * 255);
            FreeTextDa.FontColor[1] = (byte)Math.Round(fontColor[1] * 255);
            FreeTextDa.FontColor[2] = (byte)Math.Round(fontColor[2] * 255);

            Alignment = alignment;

            CPDFNative.GetFreeTextBorderColor(AnnotPtr, borderColor);
            for (int i = 0; i < 3; i++) {
                if (borderColor[i] == 4.2949673E+09F) {
                    borderColor[i] = 1;
                }
            }
            this.LineColor = new byte[3];
            this.LineColor[0] = (byte)Math.Round(borderColor[0] * 255);
            this.LineColor[1] = (byte)Math.Round(borderColor[1] * 255);
            this.LineColor[2] = (byte)Math.Round(borderColor[2] * 255);

            // The return value says whether the annotation has a background; without one the color
            // is set to white, so BgColor is a three-byte array after any valid construction.
            HasBgColor = CPDFNative.GetFreeTextBgColor(AnnotPtr, bgColor);
            if (HasBgColor) {
                for (int i = 0; i < 3; i++) {
                    if (bgColor[i] == 4.2949673E+09F) {
                        bgColor[i] = 1;
                    }
                }
            } else {
                bgColor[0] = 1.0f;
                bgColor[1] = 1.0f;
                bgColor[2] = 1.0f;
                
            }
            this.BgColor = new byte[3];
            this.BgColor[0] = (byte)Math.Round(bgColor[0] * 255);
            this.BgColor[1] = (byte)Math.Round(bgColor[1] * 255);
            this.BgColor[2] = (byte)Math.Round(bgColor[2] * 255);
        }
        
        /// <summary>
        /// Set text style.
        /// </summary>
        /// <param name="freetextDa"></param>
        /// <returns></returns>
        public bool SetFreetextDa(CTextAttribute freetextDa)
        {
            // FontColor must have at least three entries; the cached Alignment and Content are
            // resent unchanged because SetFreeText writes all of them at once.
            if (!IsValid()||freetextDa == null) {
                return false;
            }
            float[] fontColor = new float[3];
            fontColor[0] = (float)freetextDa.FontColor[0] / 255;
            fontColor[1] = (float)freetextDa.FontColor[1] / 255;
            fontColor[2] = (float)freetextDa.FontColor[2] / 255;
            if (!CPDFNative.SetFreeText(AnnotPtr, freetextDa.FontName, freetextDa.FontSize, fontColor, this.Alignment, this.Content)) {
                return false;
            }
            // Stores the caller's object itself, so later changes the caller makes to it show up
            // here without reaching the native side.
            this.FreeTextDa = freetextDa;
            return true;
        }

        /// <summary>
        /// Setting Text Alignment Style.
        /// </summary>
        /// <param name="alignment"></param>
        /// <returns></returns>
        public bool SetFreetextAlignment(C_TEXT_ALIGNMENT alignment)
        {
            // ALIGNMENT_UNKNOW is rejected; the cached FreeTextDa, set by the constructor for a
            // valid handle, supplies the font fields for the combined write.
            if (!IsValid() || alignment == C_TEXT_ALIGNMENT.ALIGNMENT_UNKNOW) {
                return false;
            }
            float[] fontColor = new float[3];
            fontColor[0] = (float)this.FreeTextDa.FontColor[0] / 255;
            fontColor[1] = (float)this.FreeTextDa.FontColor[1] / 255;
            fontColor[2] = (float)this.FreeTextDa.FontColor[2] / 255;
            if (!CPDFNative.SetFreeText(AnnotPtr, this.FreeTextDa.FontName, this.FreeTextDa.FontSize, fontColor, alignment, this.Content)) {
                return false;
            }
            this.Alignment = alignment;
            return true;
        }

        /// <summary>
        /// Setting Text Border Width.
        /// </summary>
        /// <param name="lineWidth"></param>
        /// <returns></returns>
        public bool SetLineWidth(float lineWidth)
        {
            // Validation and the native write are left to the base SetBorderWidth; LineWidth
            // changes only when it succeeds.
            if (!SetBorderWidth(lineWidth)) {
                return false;
            }
            this.LineWidth = lineWidth;
            return true;
        }

        /// <summary>
        /// Setting Text Transparency.
        /// </summary>
        /// <param name="transparency"></param>
        /// <returns></returns>
        public override bool SetTransparency(byte transparency)
        {
            // The cached Transparency is updated only after the base call succeeds.
            if (!base.SetTransparency(transparency)) {
                return false;
            }
            Transparency = transparency;
            return true;
        }

        /// <summary>
        /// Setting Text Border Color.
        /// </summary>
        /// <param name="lineColor"></param>
        /// <returns></returns>
        public bool SetLineColor(byte[] lineColor)
        {
            // lineColor needs at least three bytes, each divided by 255 before the native call,
            // and the caller's array is stored as is.
            if (!IsValid() || lineColor == null) {
                return false;
            }
            float[] borderColor = new float[3];
            borderColor[0] = (float)lineColor[0] / 255;
            borderColor[1] = (float)lineColor[1] / 255;
            borderColor[2] = (float)lineColor[2] / 255;
            if (!CPDFNative.SetFreeTextBorderColor(AnnotPtr, borderColor)) {
                return false;
            }
            this.LineColor = lineColor;
            return true;
        }

        /// <summary>
        /// Setting Text Background Color.
        /// </summary>
        /// <param name="bgColor"></param>
        /// <returns></returns>
        public bool SetBgColor(byte[] bgColor)
        {
            if (!IsValid() || bgColor == null) {
                return false;
            }
            float[] color = new float[3];
            color[0] = (float)bgColor[0] / 255;
            color[1] = (float)bgColor[1] / 255;
            color[2] = (float)bgColor[2] / 255;
            if (!CPDFNative.SetFreeTextBgColor(AnnotPtr, color)) {
                return false;
            }
            // A successful set marks the background as present, so HasBgColor can turn true after
            // construction found none.
            this.HasBgColor = true;
            this.BgColor = bgColor;
            return true;
        }

        /// <summary>
        /// Clear Text Background Color.
        /// </summary>
        /// <returns></returns>
        public bool ClearBgColor()
        {
            if (!IsValid()) {
                return false;
            }
            // On success the existing BgColor array is overwritten with white in place, so an
            // array earlier passed to SetBgColor is changed as well.
            if (!CPDFNative.ClearFreeTextBgColor(AnnotPtr)) {
                return false;
            }
            this.HasBgColor = false;
            this.BgColor[0] = 255;
            this.BgColor[1] = 255;
            this.BgColor[2] = 255;
            return true;
        }

        /// <summary>
        /// Setting Text Rectangular Box.
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public override bool SetRect(CRect rect)
        {
            // Rect is updated before UpdateAp runs, so a false return from UpdateAp still leaves
            // the new Rect cached.
            if (!base.SetRect(rect)) {
                return false;
            }
            this.Rect = rect;
            return UpdateAp(); ;
        }

        /// <summary>
        /// Setting Text Content.
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public override bool SetContent(string content)
        {
            // Null content is rejected but an empty string is passed on; the cached style and
            // alignment are resent with it.
            if (!IsValid()||content == null) {
                return false;
            }
            float[] fontColor = new float[3];
            fontColor[0] = (float)this.FreeTextDa.FontColor[0] / 255;
            fontColor[1] = (float)this.FreeTextDa.FontColor[1] / 255;
            fontColor[2] = (float)this.FreeTextDa.FontColor[2] / 255;
            if (!CPDFNative.SetFreeText(AnnotPtr, this.FreeTextDa.FontName, this.FreeTextDa.FontSize, fontColor, this.Alignment, content)) {
                return false;
            }
            this.Content = content;
            return true;
        }

        /// <summary>
        /// Intension is updated only when the native setter reports success, and that result is
        /// returned unchanged.
        /// </summary>
        internal bool SetIntenSion(C_TEXT_INTENSION intension)
        {
            if (!IsValid()) {
                return false;
            }
            bool isSuccess = CPDFNative.SetFreeTextIntension(AnnotPtr, intension);
            if(isSuccess) {
                this.Intension = intension;
            }
            return isSuccess;
        }

       
        /// <summary>
        /// Collects a text callout point.
        /// </summary>
        /// <param name="point"></param>
        private void GetPoints(CPoint point)
        {
            // Target of the native callback: each point the native side reports is appended to
            // calloutPointList in the order it arrives.
            calloutPointList.Add(point);
        }
        
        /// <summary>
        /// Loads once and returns the same list instance afterwards, so callers that edit it edit
        /// the cache; an invalid handle gets a fresh empty list that isn't cached.
        /// </summary>
        internal List<CPoint> GetCalloutPoints()
        {
            if (!IsValid()) {
                return new List<CPoint>();
            }
            if (calloutPointList != null) {
                return calloutPointList;
            }
            calloutPointList = new List<CPoint>();
            // The delegate is kept in a field so the garbage collector can't reclaim it while
            // native code holds the function pointer made from it.
            callback = new PointsCallback(GetPoints);
            CPDFNative.GetFreetextCallout(Page.PagePtr, AnnotPtr, Marshal.GetFunctionPointerForDelegate(callback));
            return calloutPointList;
           
        }

        /// <summary>
        /// Setting Text Callout Points.
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        internal bool SetCalloutPoints(List<CPoint> points)
        {
            if (!IsValid()) {
                return false;
            }
            // Points are flattened to x, y pairs, so (1,2) and (3,4) become {1,2,3,4}, and the
            // float count of 4, not the point count, is passed.
            float[] points_list = new float[points.Count*2];
            for (int i = 0; i < points.Count; i++) {
                points_list[2*i] = points[i].x;
                points_list[2*i+ 1] = points[i].y;
            }
            if (!CPDFNative.SetFreetextCallout(Page.PagePtr, AnnotPtr, points_list, points_list.Length)) {
                return false;
            }
            // The caller's list is stored, replacing any list loaded through the callback.
            calloutPointList = points;
            return true;
        }

        /// <summary>
        /// The native call fills rectDiff by ref; an invalid handle yields a default CRect.
        /// </summary>
        internal CRect GetRectDiff()
        {
            if (!IsValid()) {
                return new CRect();
            }
            CRect rectDiff = new CRect();
            CPDFNative.GetFreetextRectDiff(Page.PagePtr, AnnotPtr, ref rectDiff);
            return rectDiff;
        }

        /// <summary>
        /// Returns the native result directly; nothing is cached.
        /// </summary>
        internal bool SetRectDiff(CRect rect)
        {
            if (!IsValid()) {
                return false;
            }
            return CPDFNative.SetFreetextRectDiff(Page.PagePtr, AnnotPtr, rect);
        }

        /// <summary>
        /// An invalid handle reports LINETYPE_NONE instead of calling native code.
        /// </summary>
        internal C_LINE_TYPE GetLineEnding()
        {
            if (!IsValid()) {
                return C_LINE_TYPE.LINETYPE_NONE;
            }
            return CPDFNative.GetFreetextLineEnding(AnnotPtr);
        }

        /// <summary>
        /// The native result is returned directly; no cached line ending exists to update.
        /// </summary>
        internal bool SetLineEnding(C_LINE_TYPE lineType)
        {
            if (!IsValid()) {
                return false;
            }
            return CPDFNative.SetFreetextLineEnding(AnnotPtr, lineType);
        }
    }
}
