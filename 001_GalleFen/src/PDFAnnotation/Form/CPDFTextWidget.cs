using GalleFen.NativeMethod;
using GalleFen.PDFPage;
using System;

namespace GalleFen.PDFAnnotation.Form
{
    /// <summary>
    /// Text form field.
    /// </summary>
    public class CPDFTextWidget : CPDFWidget
    {
        /// <summary>
        /// Gets the text of the field.
        /// </summary>
        public string Text { get; private set; } = "";

        /// <summary>
        /// Gets the alignment of the text.
        /// </summary>
        public C_TEXT_ALIGNMENT Alignment { get; private set; } = C_TEXT_ALIGNMENT.ALIGNMENT_LEFT;

        /// <summary>
        /// Gets if the field takes several lines.
        /// </summary>
        public bool IsMultiLine { get; private set; } = false;

        /// <summary>
        /// Gets if the field hides its text as a password.
        /// </summary>
        public bool IsPassword { get; private set; } = false;

        internal CPDFTextWidget(CPDFPage page, IntPtr annotPtr) : base(page, annotPtr, C_WIDGET_TYPE.WIDGET_TEXTFIELD)
        {
            if (!IsValid())
            {
                return;
            }
            Text = CPDFNative.GetTextFieldContent(AnnotPtr);
            Alignment = CPDFNative.GetTextJustification(AnnotPtr);
            IsMultiLine = CPDFNative.IsMultiLine(AnnotPtr);
            IsPassword = CPDFNative.IsPassword(AnnotPtr);
        }

        /// <summary>
        /// Set the text of the field.
        /// </summary>
        /// <param name="text">text</param>
        public bool SetText(string text)
        {
            if (!IsValid())
            {
                return false;
            }
            if (!CPDFNative.SetTextFieldContent(AnnotPtr, text))
            {
                return false;
            }
            Text = text;
            return true;
        }

        /// <summary>
        /// Set the alignment of the text.
        /// </summary>
        /// <param name="alignment">alignment</param>
        public bool SetJustification(C_TEXT_ALIGNMENT alignment)
        {
            if (!IsValid())
            {
                return false;
            }
            if (!CPDFNative.SetTextJustification(AnnotPtr, alignment))
            {
                return false;
            }
            Alignment = alignment;
            return true;
        }

        /// <summary>
        /// Set if the field takes several lines.
        /// </summary>
        /// <param name="isMultiLine">several lines</param>
        public bool SetMultiLine(bool isMultiLine)
        {
            if (!IsValid())
            {
                return false;
            }
            CPDFNative.SetMultiLine(AnnotPtr, isMultiLine);
            IsMultiLine = isMultiLine;
            return true;
        }
    }
}
