/*
 * Enumerations for text rendering mode and text alignment used when editing page content.
 */
namespace GalleFen.PDFPage.Edit
{
    internal enum CPDFEditTextRenderingMode
    {
        CPDFEDITMODE_UNKNOWN = -1,
        CPDFEDITMODE_FILL,
        CPDFEDITMODE_STROKE,
        CPDFEDITMODE_FILL_STROKE,
        CPDFEDITMODE_INVISIBLE,
        CPDFEDITMODE_FILL_CLIP,
        CPDFEDITMODE_STROKE_CLIP,
        CPDFEDITMODE_FILL_STROKE_CLIP,
        CPDFEDITMODE_CLIP,
    }

    public enum TextAlignType
    {
        AlignNone = 0,
        /// <summary>
        /// Values skip 1: AlignLeft is 2, so AlignRight is 3, AlignJustify 4 and AlignMiddle 5.
        /// </summary>
        AlignLeft = 2,
        AlignRight,
        AlignJustify,
        AlignMiddle,
    }
}
