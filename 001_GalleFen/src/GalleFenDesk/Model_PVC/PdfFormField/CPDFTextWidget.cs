using GalleFen.PDFPage;
using System;

namespace GalleFen.PDFAnnotation.Form
{
    /// <summary>
    /// Text form field.
    /// </summary>
    public class CPDFTextWidget : CPDFWidget
    {
        internal CPDFTextWidget(CPDFPage page, IntPtr annotPtr) : base(page, annotPtr, C_WIDGET_TYPE.WIDGET_TEXTFIELD)
        {
        }
    }
}
