using GalleFen.PDFPage;
using System;

namespace GalleFen.PDFAnnotation
{
    /// <summary>
    /// Square annotation: the same properties as the circle annotation.
    /// </summary>
    public class CPDFSquareAnnotation : CPDFCircleAnnotation
    {
        internal CPDFSquareAnnotation(CPDFPage page, IntPtr annotPtr) : base(page, annotPtr, C_ANNOTATION_TYPE.C_ANNOTATION_SQUARE)
        {
        }
    }
}
