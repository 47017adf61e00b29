using GalleFen.NativeMethod;
using GalleFen.PDFDocument.Action;
using GalleFen.PDFPage;
using System;

namespace GalleFen.PDFAnnotation.Form
{
    /// <summary>
    /// Push button form field.
    /// </summary>
    public class CPDFPushButtonWidget : CPDFWidget
    {
        internal CPDFPushButtonWidget(CPDFPage page, IntPtr annotPtr) : base(page, annotPtr, C_WIDGET_TYPE.WIDGET_PUSHBUTTON)
        {
        }

        /// <summary>
        /// Get the title of the button.
        /// </summary>
        /// <returns>title</returns>
        public string GetButtonTitle()
        {
            if (!IsValid())
            {
                return "";
            }
            return CPDFNative.GetButtonTitle(AnnotPtr);
        }
        /// <summary>
        /// Set the title of the button.
        /// </summary>
        /// <param name="buttonTitle">title</param>
        public bool SetButtonTitle(string buttonTitle)
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.SetButtonTitle(AnnotPtr, buttonTitle);
        }
        /// <summary>
        /// Get the action the button runs.
        /// </summary>
        /// <returns>action, null if none</returns>
        public CPDFAction GetButtonAction()
        {
            if (!IsValid())
            {
                return null;
            }
            IntPtr actionPtr = CPDFNative.GetButtonAction(AnnotPtr);
            if (actionPtr == IntPtr.Zero)
            {
                return null;
            }
            C_ACTION_TYPE type = CPDFNative.GetActionType(actionPtr);
            return CPDFAction.InstanceAction(type, actionPtr);
        }
        /// <summary>
        /// Set the action the button runs.
        /// </summary>
        /// <param name="action">action</param>
        public bool SetButtonAction(CPDFAction action)
        {
            if (!IsValid() || action == null)
            {
                return false;
            }
            return CPDFNative.SetButtonAction(AnnotPtr, action.ActionPtr);
        }
    }
}
