using GalleFen.PDFPage;
using System;

namespace GalleFen.PDFAnnotation
{
    /// <summary>
    /// Underline annotation.
    /// </summary>
    public class CPDFUnderlineAnnotation : CPDFMarkupAnnotation
    {
        internal CPDFUnderlineAnnotation(CPDFPage page, IntPtr annotPtr) : base(page, annotPtr, C_ANNOTATION_TYPE.C_ANNOTATION_UNDERLINE)
        {
        }
    }
}
