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
    }
}
