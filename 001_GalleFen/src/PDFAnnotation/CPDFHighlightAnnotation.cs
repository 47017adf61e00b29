/*
 * Represents a highlight annotation, with all color, quad-point and transparency handling
 * inherited from the markup base.
 */
using GalleFen.PDFPage;
using System;

namespace GalleFen.PDFAnnotation
{
    /// <summary>
    /// Highlight annotation.
    /// </summary>
    public class CPDFHighlightAnnotation : CPDFMarkupAnnotation
    {
        internal CPDFHighlightAnnotation(CPDFPage page, IntPtr annotPtr) : base(page, annotPtr, C_ANNOTATION_TYPE.C_ANNOTATION_HIGHLIGHT)
        {
        }

    }
}
