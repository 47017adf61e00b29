using GalleFen.NativeMethod;
using GalleFen.PDFPage;
using System;

namespace GalleFen.PDFAnnotation.Form
{
    /// <summary>
    /// Radio button form field.
    /// </summary>
    public class CPDFRadioButtonWidget : CPDFWidget
    {
        internal CPDFRadioButtonWidget(CPDFPage page, IntPtr annotPtr) : base(page, annotPtr, C_WIDGET_TYPE.WIDGET_RADIOBUTTON)
        {
        }

        /// <summary>
        /// Get if the radio button is checked.
        /// </summary>
        /// <returns>if checked</returns>
        public bool IsChecked()
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.GetRadioButtonIsChecked(AnnotPtr);
        }
        /// <summary>
        /// Check or uncheck the radio button.
        /// </summary>
        /// <param name="isChecked">checked</param>
        public bool SetChecked(bool isChecked)
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.SetRadioButtonIsChecked(AnnotPtr, isChecked);
        }
        /// <summary>
        /// Get the value the field takes when the radio button is checked.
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
        /// Set the value the field takes when the radio button is checked.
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
        /// <summary>
        /// Get the name of the group of radio buttons the button belongs to.
        /// </summary>
        /// <returns>group name</returns>
        public string GetGroupName()
        {
            if (!IsValid())
            {
                return "";
            }
            return CPDFNative.GetRdBtnGroupName(AnnotPtr);
        }
        /// <summary>
        /// Put the button in a group of radio buttons: one button of a group is checked at a time.
        /// </summary>
        /// <param name="groupName">group name</param>
        public bool SetGroupName(string groupName)
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.SetRdBtnGroupName(AnnotPtr, groupName);
        }
    }
}
