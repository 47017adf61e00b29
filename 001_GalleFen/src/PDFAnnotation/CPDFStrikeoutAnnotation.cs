using GalleFen.PDFPage;
using System;

namespace GalleFen.PDFAnnotation
{
    /// <summary>
    /// Strikeout annotation.
    /// </summary>
    public class CPDFStrikeoutAnnotation : CPDFMarkupAnnotation
    {
        internal CPDFStrikeoutAnnotation(CPDFPage page, IntPtr annotPtr) : base(page, annotPtr, C_ANNOTATION_TYPE.C_ANNOTATION_STRIKEOUT)
        {
        }
    }
}
