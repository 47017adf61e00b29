using GalleFen.PDFPage;
using System;

namespace GalleFen.PDFAnnotation
{
    /// <summary>
    /// Squiggly annotation.
    /// </summary>
    public class CPDFSquigglyAnnotation : CPDFMarkupAnnotation
    {
        internal CPDFSquigglyAnnotation(CPDFPage page, IntPtr annotPtr) : base(page, annotPtr, C_ANNOTATION_TYPE.C_ANNOTATION_SQUIGGLY)
        {
        }
    }
}
