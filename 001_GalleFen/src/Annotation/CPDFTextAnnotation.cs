using GalleFen.PDFPage;
using System;

namespace GalleFen.PDFAnnotation
{
    /// <summary>
    /// Note (text) annotation.
    /// </summary>
    public class CPDFTextAnnotation : CPDFAnnotation
    {
        internal CPDFTextAnnotation(CPDFPage page, IntPtr annotPtr) : base(page, annotPtr, C_ANNOTATION_TYPE.C_ANNOTATION_TEXT)
        {
        }
    }
}
