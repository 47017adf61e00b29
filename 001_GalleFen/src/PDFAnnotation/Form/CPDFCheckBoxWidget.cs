using GalleFen.NativeMethod;
using GalleFen.PDFPage;
using System;

namespace GalleFen.PDFAnnotation.Form
{
    /// <summary>
    /// Check box form field.
    /// </summary>
    public class CPDFCheckBoxWidget : CPDFWidget
    {
        internal CPDFCheckBoxWidget(CPDFPage page, IntPtr annotPtr) : base(page, annotPtr, C_WIDGET_TYPE.WIDGET_CHECKBOX)
        {
        }

        /// <summary>
        /// Get if the check box is checked.
        /// </summary>
        /// <returns>if checked</returns>
        public bool IsChecked()
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.GetCheckBoxIsChecked(AnnotPtr);
        }
        /// <summary>
        /// Check or uncheck the check box.
        /// </summary>
        /// <param name="isChecked">checked</param>
        public bool SetChecked(bool isChecked)
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.SetCheckBoxIsChecked(AnnotPtr, isChecked);
        }
        /// <summary>
        /// Get the value the field takes when the check box is checked.
        /// </summary>
        /// <returns>export value</returns>
        public string GetExportValue()
        {
            if (!IsValid())
            {
                return "";
            }
            return CPDFNative.GetWidgetExportValue(AnnotPtr);
        }
        /// <summary>
        /// Set the value the field takes when the check box is checked.
        /// </summary>
        /// <param name="exportValue">export value</param>
        public void SetExportValue(string exportValue)
        {
            if (!IsValid())
            {
                return;
            }
            CPDFNative.SetWidgetExportValue(AnnotPtr, exportValue);
        }
    }
}
