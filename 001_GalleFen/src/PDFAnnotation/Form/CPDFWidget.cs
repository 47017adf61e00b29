using GalleFen.NativeMethod;
using GalleFen.PDFAnnotation;
using GalleFen.PDFPage;
using GalleFen.PDFDocument;
using System;

namespace GalleFen.PDFAnnotation.Form
{
    /// <summary>
    /// The object of PDF form.
    /// </summary>
    public class CPDFWidget : CPDFAnnotation
    {
        /// <summary>
        /// Set once by the constructor and never changed afterwards.
        /// </summary>
        public C_WIDGET_TYPE WidgeType { get; private set; }

        /// <summary>
        /// The base always records the annotation as a widget; the specific widget kind is kept
        /// separately in WidgeType.
        /// </summary>
        internal CPDFWidget(CPDFPage page, IntPtr annotPtr, C_WIDGET_TYPE widgetType) : base(page, annotPtr, C_ANNOTATION_TYPE.C_ANNOTATION_WIDGET)
        {
            WidgeType = widgetType;
        }

        /// <summary>
        /// Set form name.
        /// </summary>
        /// <param name="fieldName">form name</param>
        public void SetFieldName(string fieldName)
        {
            if (!IsValid())
            {
                // An invalid widget is skipped silently; there is no result to test.
                return;
            }
            CPDFNative.SetWidgetFieldName(AnnotPtr, fieldName);
        }
        /// <summary>
        /// Get form name.
        /// </summary>
        /// <returns>form name</returns>
        public string GetFieldName()
        {
            if (!IsValid())
            {
                // An invalid widget gives an empty string, not null.
                return "";
            }
            return CPDFNative.GetWidgetFieldName(AnnotPtr);
        }
        /// <summary>
        /// Set form property.
        /// </summary>
        /// <param name="fieldFlag">form property</param>
        public bool SetFieldFlag(int fieldFlag)
        {
            if (!IsValid())
            {
                return false;
            }
            // Returns true whenever the widget is valid and the native call was made.
            CPDFNative.SetWidgetFieldFlag(AnnotPtr, fieldFlag);
            return true;
        }
        /// <summary>
        /// Get form property.
        /// </summary>
        /// <returns>form property</returns>
        public int GetFieldFlag()
        {
            if (!IsValid())
            {
                return 0;
            }
            return CPDFNative.GetWidgetFieldFlag(AnnotPtr);
        }
        /// <summary>
        /// Get if annotation is read only.
        /// </summary>
        /// <returns>if annotation is read only. if true, users can't modify annotation.</returns>
        public override bool GetIsReadOnly()
        {
            if (!IsValid())
            {
                return false;
            }
            // Only the lowest bit of the field flags decides read-only; all other bits are ignored
            // here. An invalid widget reports false.
            if ((GetFieldFlag() & 1) != 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Set if annotation is read only.
        /// </summary>
        /// <param name="isReadOnly"> if ture, users can't modify </param>
        public override bool SetIsReadOnly(bool isReadOnly)
        {
            if (!IsValid())
            {
                return false;
            }
            // Read-modify-write so every other flag bit survives. For example, flags 6 becomes 7
            // when set read-only, and 7 becomes 6 when cleared.
            int flags = GetFieldFlag();
            if (isReadOnly)
            {
                return SetFieldFlag(flags | 1);

            }
            return SetFieldFlag(flags & (~1));
        }
        /// <summary>
        /// Set form type.
        /// </summary>
        /// <param name="fieldType"> form type </param>
        public bool SetFieldType(string fieldType)
        {
            if (!IsValid())               
            {                             
                return false;  
            }
            CPDFNative.SetWidgetFieldType(AnnotPtr, fieldType);
            return true;
        }
        /// <summary>
        /// Get form type.
        /// </summary>
        /// <returns>form type</returns>
        public string GetFieldType()
        {
            if (!IsValid())
            {
                return "";
            }
            return CPDFNative.GetWidgetFieldType(AnnotPtr);
        }
        /// <summary>
        /// Set background color.
        /// </summary>
        /// <param name="rgbColor">background color</param>
        public bool SetWidgetBgRGBColor(byte[] rgbColor)
        {
            if (!IsValid())
            {
                return false;
            }
            // Bytes 0–255 are scaled to 0..1 floats, so 128 becomes about 0.502. The array needs
            // at least three elements; any beyond the third are ignored.
            return CPDFNative.SetWidgetBgRGBColor(AnnotPtr, (float)rgbColor[0] / 255, (float)rgbColor[1] / 255, (float)rgbColor[2] / 255);
        }
        /// <summary>
        /// Get background color.
        /// </summary>
        /// <param name="rgbColor">background color</param>
        /// <returns>if found background color</returns>
        public bool GetWidgetBgRGBColor(ref byte[] rgbColor)
        {
            if (!IsValid())
            {
                return false;
            }
            float[] rgb = new float[3];
            if (CPDFNative.GetWidgetBgRGBColor(AnnotPtr, rgb))
            {
                // The caller's array is replaced only on success; on failure it is left as passed
                // in.
                rgbColor = new byte[3];
                // Rounding makes the byte round trip stable: 0.502 * 255 = 128.01, which gives
                // 128.
                rgbColor[0] = (byte)Math.Round(rgb[0] * 255);
                rgbColor[1] = (byte)Math.Round(rgb[1] * 255);
                rgbColor[2] = (byte)Math.Round(rgb[2] * 255);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Clear background color.
        /// </summary>
        public bool ClearWidgetBgRGBColor()
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.ClearWidgetBgRGBColor(AnnotPtr);
        }
        /// <summary>
        /// Set border color.
        /// </summary>
        /// <param name="rgbColor">border color</param>
        public bool SetWidgetBorderRGBColor(byte[] rgbColor)
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.SetWidgetBorderRGBColor(AnnotPtr, (float)rgbColor[0] / 255, (float)rgbColor[1] / 255, (float)rgbColor[2] / 255);
        }
        /// <summary>
        /// Get border color.
        /// </summary>
        /// <param name="rgbColor">border color</param>
        /// <returns>if found border color</returns>
        public bool GetWidgetBorderRGBColor(ref byte[] rgbColor)
        {
            if (!IsValid())
            {
                return false;
            }
            float[] rgb = new float[3];
            if (CPDFNative.GetWidgetBorderRGBColor(AnnotPtr, rgb))
            {
                // Same scaling and rounding as the background color; the caller's array is
                // replaced only on success.
                rgbColor = new byte[3];
                rgbColor[0] = (byte)Math.Round(rgb[0] * 255);
                rgbColor[1] = (byte)Math.Round(rgb[1] * 255);
                rgbColor[2] = (byte)Math.Round(rgb[2] * 255);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Clear border color.
        /// </summary>
        public bool ClearWidgetBorderRGBColor()
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.ClearWidgetBorderRGBColor(AnnotPtr);
        }
        /// <summary>
        /// Set border style.
        /// </summary>
        /// <param name="borderStyle">border style</param>
        public bool SetWidgetBorderStyle(C_BORDER_STYLE borderStyle)
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.SetWidgetBorderStyle(AnnotPtr, borderStyle);
        }
        /// <summary>
        /// Get border style.
        /// </summary>
        /// <returns>border style</returns>
        public C_BORDER_STYLE GetWidgetBorderStyle()
        {
            if (!IsValid())
            {
                // Solid is the default reported for an invalid widget.
                return C_BORDER_STYLE.BS_SOLID;
            }
            return CPDFNative.GetWidgetBorderStyle(AnnotPtr);
        }
        /// <summary>
        /// Set check style.
        /// </summary>
        /// <param name="checkStyle">check style</param>
        public bool SetWidgetCheckStyle(C_CHECK_STYLE checkStyle)
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.SetWidgetCheckStyle(AnnotPtr, checkStyle);
        }
        /// <summary>
        /// Get check style.
        /// </summary>
        /// <returns>check style</returns>
        public C_CHECK_STYLE GetWidgetCheckStyle()
        {
            if (!IsValid())
            {
                // Check is the default reported for an invalid widget.
                return C_CHECK_STYLE.CK_CHECK;
            }
            return CPDFNative.GetWidgetCheckStyle(AnnotPtr);
        }
        /// <summary>
        /// Set check color.
        /// </summary>
        /// <param name="rgbColor">check color</param>
        public bool SetWidgetCheckColor(byte[] rgbColor)
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.SetWidgetCheckRGBColor(AnnotPtr, (float)rgbColor[0] / 255, (float)rgbColor[1] / 255, (float)rgbColor[2] / 255);
        }
        /// <summary>
        /// Get check color.
        /// </summary>
        /// <returns>check color</returns>
        public byte[] GetWidgetCheckColor()
        {
            // The result is never null. An invalid widget yields {0, 0, 0}, and any channel the
            // native call leaves unwritten also stays 0.
            float[] rgb = new float[3];
            byte[] rgbColor = new byte[3];
            if (!IsValid())
            {
                return rgbColor;
            }
            CPDFNative.GetWidgetCheckRGBColor(AnnotPtr, rgb);
            rgbColor[0] = (byte)Math.Round(rgb[0] * 255);
            rgbColor[1] = (byte)Math.Round(rgb[1] * 255);
            rgbColor[2] = (byte)Math.Round(rgb[2] * 255);
            return rgbColor;
        }
        /// <summary>
        /// Update form ap.
        /// </summary>
        /// <returns>if content changes must call this function</returns>
        public bool UpdateFormAp()
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.UpdateFormAp(AnnotPtr);
        }

        /// <summary>
        /// Reset form.
        /// </summary>
        /// <returns>if empty form true else false</returns>
        public bool ResetForm()
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.ResetForm(AnnotPtr);
        }
        internal string GetToolTips()
        {
            if (!IsValid())
            {
                return string.Empty;
            }
            return CPDFNative.GetWidgetToolTips(AnnotPtr);
        }
        internal void SetToolTips(string toolTips)
        {
            if (!IsValid())
            {
                return;
            }
            CPDFNative.SetWidgetToolTips(AnnotPtr, toolTips);
        }
        internal int GetTableIndex()
        {
            if (!IsValid())
            {
                // -1 marks an invalid widget.
                return -1;
            }
            return CPDFNative.GetWidgetTabIndex(AnnotPtr);

        }
    }


}
