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
    }
}
