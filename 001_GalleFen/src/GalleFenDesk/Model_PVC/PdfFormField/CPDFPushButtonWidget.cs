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
    }
}
