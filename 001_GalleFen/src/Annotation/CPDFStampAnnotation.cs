using GalleFen.PDFPage;
using System;

namespace GalleFen.PDFAnnotation
{
    /// <summary>
    /// Stamp annotation.
    /// </summary>
    public class CPDFStampAnnotation : CPDFAnnotation
    {
        internal CPDFStampAnnotation(CPDFPage page, IntPtr annotPtr) : base(page, annotPtr, C_ANNOTATION_TYPE.C_ANNOTATION_STAMP)
        {
        }
    }
}
