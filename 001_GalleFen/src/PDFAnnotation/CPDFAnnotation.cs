using GalleFen.Import;
using GalleFen.NativeMethod;
using GalleFen.PDFPage;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace GalleFen.PDFAnnotation
{
    /// <summary>
    /// PDF annotation object.
    /// </summary>
    public class CPDFAnnotation
    {
        /// <summary>
        /// Gets the page of the annotation.
        /// </summary>
        public CPDFPage Page { get; private set; }

        /// <summary>
        /// Gets the annot type of the annotation.
        /// </summary>
        public C_ANNOTATION_TYPE Type { get; private set; }

        /// <summary>
        /// Gets whether the annotation is popup annotation.
        /// </summary>
        internal bool IsPopup { get; private set; } // Is the pop-up annotation

        /// <summary>
        /// Gets the rectangle of the popup annot.
        /// </summary>
        internal System.Windows.Rect PopupRect { get; private set; } // Pop-up annotation rect data
        /// <summary>
        /// Gets whether the popup is opened.
        /// </summary>
        internal bool IsPopupOpen { get; private set; } 

        List<IntPtr> replyPtrList; // Ptr list of reply
        Import.PtrCallback callback; // Call back for getting replies

        /// <summary>
        /// Gets the ptr of the annot.
        /// </summary>
        internal IntPtr AnnotPtr { get; private set; } // Pointer in the unmanaged space of the annotation object.

        // Create annotations in the page by AnnotationPtr returned by unmanaged.
        internal CPDFAnnotation(CPDFPage page, IntPtr annotPtr, C_ANNOTATION_TYPE type)
        {
            this.Page = page;
            this.AnnotPtr = annotPtr;
            this.Type = type;
        }
        /// <summary>
        /// Gets whether the annotation is valid.
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            return (this.AnnotPtr != IntPtr.Zero);
        }
        /// <summary>
        /// Release the annot.
        /// </summary>
        public virtual void ReleaseAnnot()
        {
            if (!IsValid())
            {
                return;
            }
            CPDFNative.ClearAnnot(this.AnnotPtr);
            this.AnnotPtr = IntPtr.Zero;
        }
        /// <summary>
        /// Sets the rectangle of the annot.
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public virtual bool SetRect(CRect rect)
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.SetAnnotRect(this.Page.PagePtr, this.AnnotPtr, rect);
        }
        /// <summary>
        /// Gets the rectangle of the annot.
        /// </summary>
        /// <returns></returns>
        public CRect GetRect()
        {
            CRect rect = new CRect();
            if (!IsValid())
            {
                return rect;
            }

            CPDFNative.GetAnnotRect(this.Page.PagePtr, this.AnnotPtr, ref rect);
            return rect;
        }
        /// <summary>
        /// Gets the flags of the annot.
        /// </summary>
        /// <returns></returns>
        public int GetFlags()
        {
            if (!IsValid())
            {
                return 0;
            }

            int flags = 0;
            CPDFNative.GetAnnotFlag(this.AnnotPtr, ref flags);
            return flags;
        }
        /// <summary>
        /// Sets the flags of the annot.
        /// </summary>
        /// <param name="flags"></param>
        /// <returns></returns>
        public bool SetFlags(int flags)
        {
            if (!IsValid())
            {
                return false;
            }

            return CPDFNative.SetAnnotFlag(this.AnnotPtr, flags);
        }
        /// <summary>
        /// Gets whether the annot can be hidden.
        /// </summary>
        /// <returns></returns>
        public virtual bool GetIsHidden()
        {
            if (!IsValid())
            {
                return false;
            }

            if ((GetFlags() & (int)CPDFAnnotationFlags.CPDFAnnotationFlagHidden) != 0)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Sets hidden status to the annot.
        /// </summary>
        /// <param name="isHidden"></param>
        /// <returns></returns>
        public virtual bool SetIsHidden(bool isHidden)
        {
            if (!IsValid())
            {
                return false;
            }

            int flags = 0;
            if (CPDFNative.GetAnnotFlag(this.AnnotPtr, ref flags))
            {
                if (isHidden)
                {
                    return SetFlags(flags | (int)CPDFAnnotationFlags.CPDFAnnotationFlagHidden);
                }
                else
                {
                    return SetFlags(flags & ~(int)CPDFAnnotationFlags.CPDFAnnotationFlagHidden);
                }
            }
            else
            {
                if (isHidden)
                {
                    return SetFlags((int)CPDFAnnotationFlags.CPDFAnnotationFlagHidden);
                }
                return true;
            }
        }
        /// <summary>
        /// Gets whether the annot is read-only.
        /// </summary>
        /// <returns></returns>
        public virtual bool GetIsReadOnly()
        {
            if (!IsValid())
            {
                return false;
            }

            if ((GetFlags() & (int)CPDFAnnotationFlags.CPDFAnnotationFlagReadOnly) != 0)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Sets read-only status to the annot.
        /// </summary>
        /// <param name="isReadOnly"></param>
        /// <returns></returns>
        public virtual bool SetIsReadOnly(bool isReadOnly)
        {
            if (!IsValid())
            {
                return false;
            }

            int flags = 0;
            if (CPDFNative.GetAnnotFlag(this.AnnotPtr, ref flags))
            {
                if (isReadOnly)
                {
                    return SetFlags(flags | (int)CPDFAnnotationFlags.CPDFAnnotationFlagReadOnly);
                }
                else
                {
                    return SetFlags(flags & ~(int)CPDFAnnotationFlags.CPDFAnnotationFlagReadOnly);
                }
            }
            else
            {
                if (isReadOnly)
                {
                    return SetFlags((int)CPDFAnnotationFlags.CPDFAnnotationFlagReadOnly);
                }
                return true;
            }
        }
        /// <summary>
        /// Gets whethe the annot is locked.
        /// </summary>
        /// <returns></returns>
        public bool GetIsLocked()
        {
            if (!IsValid())
            {
                return false;
            }

            if ((GetFlags() & (int)CPDFAnnotationFlags.CPDFAnnotationFlagLocked) != 0)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Sets lock status to the annot.
        /// </summary>
        /// <param name="isLocked"></param>
        /// <returns></returns>
        public bool SetIsLocked(bool isLocked)
        {
            if (!IsValid())
            {
                return false;
            }

            int flags = 0;
            if (CPDFNative.GetAnnotFlag(this.AnnotPtr, ref flags))
            {
                if (isLocked)
                {
                    return SetFlags(flags | (int)CPDFAnnotationFlags.CPDFAnnotationFlagLocked);
                }
                else
                {
                    return SetFlags(flags & ~(int)CPDFAnnotationFlags.CPDFAnnotationFlagLocked);
                }
            }
            else
            {
                if (isLocked)
                {
                    return SetFlags((int)CPDFAnnotationFlags.CPDFAnnotationFlagLocked);
                }
                return true;
            }
        }
        /// <summary>
        /// Sets the border width of the annot.
        /// </summary>
        /// <param name="borderWidth"></param>
        /// <returns></returns>
        public virtual bool SetBorderWidth(float borderWidth)
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.SetAnnotBorderWidth(this.AnnotPtr, borderWidth);
        }
        /// <summary>
        /// Gets the border width of the annot.
        /// </summary>
        /// <returns></returns>
        public float GetBorderWidth()
        {
            if (!IsValid())
            {
                return 1.0f;
            }
            return CPDFNative.GetAnnotBorderWidth(this.AnnotPtr);
        }
        /// <summary>
        /// Sets the line color of the annot.
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        protected virtual bool SetRGBColor(byte[] color)
        {
            if (!IsValid() || color.Length != 3)
            {
                return false;
            }
            return CPDFNative.SetAnnotRGBColor(this.AnnotPtr, color[0] / 255.0f, color[1] / 255.0f, color[2] / 255.0f);
        }
        /// <summary>
        /// Gets the line color of the annot.
        /// </summary>
        /// <returns></returns>
        protected byte[] GetRGBColor()
        {
            byte[] color = new byte[3];
            if (!IsValid())
            {
                return color;
            }
            float[] float_color = new float[3];
            CPDFNative.GetAnnotRGBColor(this.AnnotPtr, float_color);
            for (int i = 0; i < 3; ++i)
            {
                if (float_color[i] == 0xFFFFFFFF)
                {
                    float_color[i] = 1.0f;
                }
            }
            color[0] = (byte)Math.Round(float_color[0] * 255);
            color[1] = (byte)Math.Round(float_color[1] * 255);
            color[2] = (byte)Math.Round(float_color[2] * 255);

            return color;
        }
        /// <summary>
        /// Sets the transparency of the annot.
        /// </summary>
        /// <param name="transparency">0~255.</param>
        /// <returns></returns>
        public virtual bool SetTransparency(byte transparency)
        {
            if (!IsValid())
            {
                return false;
            }
            return (CPDFNative.SetAnnotTransparency(this.AnnotPtr, transparency / 255.0f));
        }
        /// <summary>
        /// Gets the transparency of annot.
        /// </summary>
        /// <returns></returns>
        public virtual byte GetTransparency()
        {
            if (!IsValid())
            {
                return 0;
            }
            float transparency = CPDFNative.GetAnnotTransparency(this.AnnotPtr);
            if (transparency > 1.0f || transparency < 0.0f)
            {
                transparency = 1.0f;
            }
            return (byte)Math.Round(transparency * 255);
        }
        /// <summary>
        /// Sets the RGB color which used to filled the interior of rectangle defined in the rectangle annot.the interior won't be filled if you don't set this color.
        /// </summary>
        /// <param name="filledColor"></param>
        /// <returns></returns>
        protected bool SetFilledRGBColor(byte[] filledColor)
        {
            if (!IsValid() || filledColor.Length != 3)
            {
                return false;
            }
            return CPDFNative.SetAnnotFilledRGBColor(this.AnnotPtr, filledColor[0] / 255.0f, filledColor[1] / 255.0f, filledColor[2] / 255.0f);
        }
        /// <summary>
        /// Gets the RGB color which used to filled the interior of rectangle defined in the rectangle annot.
        /// </summary>
        /// <param name="filledColor"></param>
        /// <returns></returns>
        protected bool GetFilledRGBColor(ref byte[] filledColor)
        {
            float[] color = new float[3];
            if (!IsValid())
            {
                return false;
            }

            if (!CPDFNative.GetAnnotFilledRGBColor(this.AnnotPtr, color))
            {
                return false;
            }
            for (int i = 0; i < 3; ++i)
            {
                if (color[i] == 0xFFFFFFFF)
                {
                    color[i] = 1.0f;
                }
            }
            filledColor = new byte[3];
            filledColor[0] = (byte)Math.Round(color[0] * 255);
            filledColor[1] = (byte)Math.Round(color[1] * 255);
            filledColor[2] = (byte)Math.Round(color[2] * 255);
            return true;
        }
        /// <summary>
        /// Sets the transparency which used to filled the interior of rectangle defined in the rectangle annot.the interior won't be filled if you don't set the transparency.
        /// </summary>
        /// <param name="transparency"></param>
        /// <returns></returns>
        protected bool SetFilledTransparency(byte transparency)
        {
            if (!IsValid())
            {
                return false;
            }

            return CPDFNative.SetAnnotFilledTransparency(this.AnnotPtr, transparency / 255.0f);
        }
        /// <summary>
        /// Gets the transparency which used to filled the interior of rectangle defined in the rectangle annot.
        /// </summary>
        /// <returns></returns>
        protected byte GetFilledTransparency()
        {
            if (!IsValid())
            {
                return (byte)0xFF;
            }
            float transparency = CPDFNative.GetAnnotFilledTransparency(this.AnnotPtr);
            if (transparency > 1.0f || transparency < 0.0f)
            {
                transparency = 1.0f;
            }
            return (byte)Math.Round(transparency * 255);
        }
        /// <summary>
        /// Clears the filled RGBcolor of the ratangle annot.The rectangle will be no internal filling when you clear RGB color and transparency.
        /// </summary>
        /// <returns></returns>
        protected bool ClearFilledRGBColor()
        {
            if (!IsValid())
            {
                return false;
            }

            return CPDFNative.ClearAnnotFilledRGBColor(this.AnnotPtr);
        }
        /// <summary>
        /// Clears the filled transparency of the ratangle annot.The rectangle will be no internal filling when you clear RGB color and transparency.
        /// </summary>
        /// <returns></returns>
        protected bool ClearFilledTransparency()
        {
            if (!IsValid())
            {
                return false;
            }

            return CPDFNative.ClearAnnotFilledTransparency(this.AnnotPtr);
        }
        /// <summary>
        /// Sets the content of the annot.
        /// </summary>
        /// <param name="content"></param>
        public virtual bool SetContent(string content)
        {
            if (!IsValid())
            {
                return false;
            }

            return CPDFNative.SetAnnotContent(this.AnnotPtr, content);
        }
        /// <summary>
        /// Gets the content of the annot.
        /// </summary>
        /// <returns></returns>
        public string GetContent()
        {
            if (!IsValid())
            {
                return "";
            }
            return CPDFNative.GetAnnotContent(this.AnnotPtr);
        }
        /// <summary>
        /// Sets the creation date of the annot.
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public bool SetCreationDate(string date)
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.SetAnnotCreationDate(this.AnnotPtr, date);
        }
        /// <summary>
        /// Gets the creation date of the annot.
        /// </summary>
        /// <returns></returns>
        public string GetCreationDate()
        {
            if (!IsValid())
            {
                return null;
            }
            return CPDFNative.GetAnnotCreationDate(this.AnnotPtr);
        }
        /// <summary>
        /// Sets the modify date of the annot.
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public bool SetModifyDate(string date)
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.SetAnnotRecentlyModifyDate(this.AnnotPtr, date);
        }
        /// <summary>
        /// Gets the modify date of the annot.
        /// </summary>
        /// <returns></returns>
        public string GetModifyDate()
        {
            if (!IsValid())
            {
                return null;
            }

            return CPDFNative.GetAnnotRecentlyModifyDate(this.AnnotPtr);
        }
        /// <summary>
        /// Sets the title of the annot.
        /// </summary>
        /// <param name="title"></param>
        /// <returns></returns>
        protected bool SetTitle(string title)
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.SetAnnotTitle(this.AnnotPtr, title);
        }
        /// <summary>
        /// Gets the title of the annot.
        /// </summary>
        /// <returns></returns>
        protected string GetTitle()
        {
            if (!IsValid())
            {
                return null;
            }
            return CPDFNative.GetAnnotTitle(this.AnnotPtr);
        }
        /// <summary>
        /// Sets the border color of the annot.
        /// </summary>
        /// <param name="r"></param>
        /// <param name="g"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        protected bool SetBorderRGBColor(float r, float g, float b)
        {
            if (!IsValid() || r<0.0f || r>1.0f || g < 0.0f || g > 1.0f || b < 0.0f || b > 1.0f)
            {
                return false;
            }
            return CPDFNative.SetAnnotBorderRGBColor(this.AnnotPtr, r, g, b);
        }
        /// <summary>
        /// Gets the border color of the annot.
        /// </summary>
        /// <returns></returns>
        protected float[] GetBorderRGBColor()
        {
            float[] color = new float[3];
            if (!IsValid())
            {
                return color;
            }
            CPDFNative.GetAnnotBorderRGBColor(this.AnnotPtr, color);
            return color;
        }
        /// <summary>
        /// Sets the background color of the annot.
        /// </summary>
        /// <param name="r"></param>
        /// <param name="g"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        protected bool SetBgRGBColor(float r, float g, float b)
        {
            if (!IsValid() || r < 0.0f || r > 1.0f || g < 0.0f || g > 1.0f || b < 0.0f || b > 1.0f)
            {
                return false;
            }
            return CPDFNative.SetAnnotBgRGBColor(this.AnnotPtr, r, g, b);
        }
        /// <summary>
        /// Gets the background color of the annot.
        /// </summary>
        /// <returns></returns>
        protected float[] GetBgRGBColor()
        {
            float[] color = new float[3];
            if (!IsValid())
            {
                return color;
            }
            CPDFNative.GetAnnotBgRGBColor(this.AnnotPtr, color);
            return color;
        }
        /// <summary>
        /// Updates the Ap(appearance stream) of the annot.
        /// </summary>
        /// <returns></returns>
        public bool UpdateAp()
        {
            if (!IsValid())
            {
                return false;
            }
            int rotation = 0;
            if (CPDFNative.HasAnnotAp(this.AnnotPtr))
            {
                rotation = CPDFNative.GetAnnotApRotation(this.AnnotPtr);
            }
            else
            {
                rotation = Page.Rotation;
            }
            return CPDFNative.UpdateAnnotAp(this.AnnotPtr, rotation);
        }

        /// <summary>
        /// Make the Ap(appearance stream) of the current annotation based on the image and the rotation angle of the annotation.
        /// </summary>
        /// <param name="imagePath">image path</param>
        /// <param name="smaskPath">smask image path, mask image, optional parameter can be null</param>
        /// <param name="rotation">the rotation angle of the annotation</param>
        /// <returns>is success or not</returns>
        public bool UpdateApWithImage(string imagePath, string smaskPath, int rotation)
        {
            if (!IsValid())
            {
                return false;
            }

            return CPDFNative.UpdateAnnotApWithImage(this.AnnotPtr, imagePath, smaskPath, rotation);
        }

        /// <summary>
        /// Make the Ap(appearance stream) of the current annotation based on the image(byte data) and the rotation angle of the annotation.
        /// </summary>
        /// <param name="imageData">image data</param>
        /// <param name="imageWidth">image width</param>
        /// <param name="imageHeight">image height</param>
        /// <param name="rotation">the rotation angle of the annotation</param>
        /// <returns>is success or not</returns>
        public bool UpdateApWithBitmap(byte[] imageData, int imageWidth, int imageHeight, int rotation)
        {
            if (!IsValid())
            {
                return false;
            }

            return CPDFNative.UpdateAnnotApWithBitmap(this.AnnotPtr, imageData, imageWidth, imageHeight, rotation);
        }

        /// <summary>
        /// Render the annot.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="bmp_data"></param>
        /// <param name="type"></param>
        public void RenderAnnot(int width, int height, byte[] bmp_data, CPDFAppearanceType type = CPDFAppearanceType.Normal)
        {
            if (!IsValid())
            {
                return;
            }
            CPDFNative.RenderAnnot(AnnotPtr, width, height, bmp_data, type);
        }
        /// <summary>
        /// Renders the annot.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="bmp_data"></param>
        /// <param name="type"></param>
        public void RenderAnnot(int width, int height, IntPtr bmp_data, CPDFAppearanceType type = CPDFAppearanceType.Normal)
        {
            if (!IsValid())
            {
                return;
            }
            CPDFNative.RenderAnnot(AnnotPtr, width, height, bmp_data, type);
        }
        /// <summary>
        /// Gets the text attribute of the annot.
        /// </summary>
        /// <returns></returns>
        public CTextAttribute GetTextAttribute()
        {
            if (!IsValid())
            {
                return new CTextAttribute();
            }
            float[] color = new float[3];
            float fontsize = 14;
            CTextAttribute textAttribute = new CTextAttribute();
            textAttribute.FontName = CPDFNative.GetAnnotFontDa(this.AnnotPtr, ref fontsize, color);
            textAttribute.FontSize = fontsize;
            for (int i = 0; i < 3; ++i)
            {
                if (color[i] == 0xFFFFFFFF)
                {
                    color[i] = 1.0f;
                }
            }
            textAttribute.FontColor = new byte[3];
            textAttribute.FontColor[0] = (byte)Math.Round(color[0] * 255);
            textAttribute.FontColor[1] = (byte)Math.Round(color[1] * 255);
            textAttribute.FontColor[2] = (byte)Math.Round(color[2] * 255);
            return textAttribute;
        }
        /// <summary>
        /// Sets the text attribute of the annot.
        /// </summary>
        /// <param name="textAttribute"></param>
        /// <returns></returns>
        public virtual bool SetTextAttribute(CTextAttribute textAttribute)
        {
            if (!IsValid() || string.IsNullOrEmpty(textAttribute.FontName) || textAttribute.FontSize <= 0.0f || textAttribute.FontColor.Length != 3)
            {
                return false;
            }

            float[] color = new float[3];
            color[0] = textAttribute.FontColor[0] / 255.0f;
            color[1] = textAttribute.FontColor[1] / 255.0f;
            color[2] = textAttribute.FontColor[2] / 255.0f;
            return CPDFNative.SetAnnotFontDa(this.AnnotPtr, textAttribute.FontName, textAttribute.FontSize, color);
        }
        /// <summary>
        /// Gets the author of the annot.
        /// </summary>
        /// <returns></returns>
        public string GetAuthor()
        {
            if (!IsValid())
            {
                return "";
            }
            return CPDFNative.GetAnnotTitle(AnnotPtr);
        }

        /// <summary>
        /// Sets the author of the annot.
        /// </summary>
        /// <param name="author"></param>
        /// <returns></returns>
        public bool SetAuthor(string author)
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.SetAnnotTitle(AnnotPtr, author);
        }
        /// <summary>
        /// Removes the annot.
        /// </summary>
        /// <returns></returns>
        public bool RemoveAnnot()
        {

            if (!CPDFSDKVerifier.DeleteAnnot)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }

            if (!IsValid())
            {
                return false;
            }

            bool bRet = CPDFNative.RemoveAnnot(this.AnnotPtr);
            if (bRet)
            {
                ReleaseAnnot();
            }

            return bRet;
        }

        /// <summary>
        /// Gets rotation of the annot.
        /// </summary>
        /// <returns></returns>
        public int GetRotation()
        {
            if (!IsValid())
            {
                return 0;
            }
            if (CPDFNative.HasAnnotAp(this.AnnotPtr))
            {
                int rotation = CPDFNative.GetAnnotApRotation(this.AnnotPtr);
                return Page.Rotation - rotation;
            }
            return Page.Rotation;
        }

        /// <summary>
        /// Gets the index of the annot.
        /// </summary>
        /// <returns></returns>
        internal int GetAnnotIndex()
        {
            if (!IsValid())
            {
                return -1;
            }
            return CPDFNative.GetAnnotIndex(Page.PagePtr, AnnotPtr);
        }
        /// <summary>
        /// Moves annot index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        internal bool MoveAnnotIndex(int index)
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.MoveAnnotIndex(Page.PagePtr, AnnotPtr, index);
        }
        /// <summary>
        /// Creates a reply annot.
        /// </summary>
        /// <returns></returns>
        internal CPDFAnnotation CreateReplyAnnotation()
        {
            if (!IsValid())
            {
                return null;
            }
            IntPtr replyPtr = CPDFNative.CreateReplyAnnotation(Page.PagePtr, AnnotPtr);
            return new CPDFTextAnnotation(Page, replyPtr);
        }

        /// <summary>
        /// Creates a reply annot with review state.
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        internal CPDFAnnotation CreateReplyStateAnnotation(CPDFAnnotationState state)
        {
            if (!IsValid())
            {
                return null;
            }
            IntPtr replyPtr = CPDFNative.CreateReplyStateAnnotation(Page.PagePtr, AnnotPtr, state);
            return new CPDFTextAnnotation(Page, replyPtr);
        }
        /// <summary>
        /// Using to get ptrs of the replies.
        /// </summary>
        /// <param name="replyPtr"></param>
        void GetRepliesPtr(IntPtr replyPtr)
        {
            replyPtrList.Add(replyPtr);
        }
        /// <summary>
        /// Gets the replies of the annot.
        /// </summary>
        /// <returns></returns>
        internal List<CPDFAnnotation> GetReplies()
        {
            if (!IsValid())
            {
                return null;
            }
            List<CPDFAnnotation> replys = new List<CPDFAnnotation>();
            replyPtrList = new List<IntPtr>();
            callback = new Import.PtrCallback(GetRepliesPtr);
            CPDFNative.GetReplies(Page.PagePtr, AnnotPtr
                            , Marshal.GetFunctionPointerForDelegate(callback));
            foreach (IntPtr replyPtr in this.replyPtrList)
            {
                CPDFTextAnnotation annot = new CPDFTextAnnotation(Page, replyPtr);
                replys.Add(annot);
            }

            return replys;
        }

        /// <summary>
        /// Sets a reply annot to the annot.
        /// </summary>
        /// <param name="replyAnnot"></param>
        /// <returns></returns>
        internal bool SetReplyAnnotation(CPDFAnnotation replyAnnot)
        {
            if (!IsValid())
            {
                return false;
            }

            return CPDFNative.SetReplyAnnotation(AnnotPtr, replyAnnot.AnnotPtr);
        }

        /// <summary>
        /// Sets the state to a marked annot.
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        internal bool SetState(CPDFAnnotationState state)
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.SetState(AnnotPtr, state);
        }
        /// <summary>
        /// Gets the state of annot.
        /// </summary>
        /// <returns></returns>
        internal CPDFAnnotationState GetState()
        {
            if (!IsValid())
            {
                return CPDFAnnotationState.C_ANNOTATION_NONE;
            }
            return CPDFNative.GetState(AnnotPtr);
        }

        /// <summary>
        /// Gets whether the annot is reply annot.
        /// </summary>
        /// <returns></returns>
        internal bool IsReplyAnnot()
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.IsReplyAnnot(AnnotPtr);
        }
        /// <summary>
        /// Gets whether the annot is marked stated annot.
        /// </summary>
        /// <returns></returns>
        internal bool IsMarkedStateAnnot()
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.IsMarkedStateAnnot(AnnotPtr);
        }
        /// <summary>
        /// Gets whether the annot is review stated annot.
        /// </summary>
        /// <returns></returns>
        internal bool IsReviewStateAnnot()
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.IsReviewStateAnnot(AnnotPtr);
        }

        /// <summary>
        /// Sets a marked state to the annot.
        /// </summary>
        /// <param name="state"></param>
        /// <param name="title"></param>
        /// <returns></returns>
        internal bool SetMarkedAnnotState(CPDFAnnotationState state, String title)
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.SetMarkedAnnotState(Page.PagePtr, AnnotPtr, state, title);
        }

        /// <summary>
        /// Sets a review state to the annot.
        /// </summary>
        /// <param name="state"></param>
        /// <param name="title"></param>
        /// <returns></returns>
        internal bool SetReviewAnnotState(CPDFAnnotationState state, String title)
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.SetReviewAnnotState(Page.PagePtr, AnnotPtr, state, title);
        }

        /// <summary>
        /// Sets a author name to the reply annot.
        /// </summary>
        /// <param name="title"></param>
        /// <returns></returns>
        internal bool SetReplyTitle(string title)
        {
            if (!IsValid())
            {
                return false;
            }

            return CPDFNative.SetTitleUTF8(AnnotPtr, title);
        }

        /// <summary>
        /// Gets a author name of the reply annot.
        /// </summary>
        /// <returns></returns>
        internal string GetReplyTitle()
        {
            if (!IsValid())
            {
                return "";
            }

            return CPDFNative.GetTitleUTF8(AnnotPtr);
        }
    }
}
