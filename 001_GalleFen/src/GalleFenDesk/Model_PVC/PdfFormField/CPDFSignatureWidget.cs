using GalleFen.PDFPage;
using System;

namespace GalleFen.PDFAnnotation.Form
{
    /// <summary>
    /// Signature form field.
    /// </summary>
    public class CPDFSignatureWidget : CPDFWidget
    {
        internal CPDFSignatureWidget(CPDFPage page, IntPtr annotPtr) : base(page, annotPtr, C_WIDGET_TYPE.WIDGET_SIGNATUREFIELDS)
        {
        }
    }
}
