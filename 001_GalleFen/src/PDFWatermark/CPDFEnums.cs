/*
 * Enumerations for watermark type and its horizontal and vertical placement.
 */
namespace GalleFen.PDFWatermark
{
    public enum C_Watermark_Type
    {
        /// <summary>
        /// Unknown is -1, so text is 0 and image is 1; the alignment enums below follow the same
        /// pattern, with left and top at 0.
        /// </summary>
        WATERMARK_TYPE_UNKNOWN = -1,
        WATERMARK_TYPE_TEXT,
        WATERMARK_TYPE_IMG,
    } 
    public enum C_Watermark_Horizalign
    {
        WATERMARK_HORIZALIGN_UNKOWN = -1,
        WATERMARK_HORIZALIGN_LEFT,
        WATERMARK_HORIZALIGN_CENTER,
        WATERMARK_HORIZALIGN_RIGHT
    }  
    public enum C_Watermark_Vertalign
    {
        WATERMARK_VERTALIGN_UNKOWN = -1,
        WATERMARK_VERTALIGN_TOP,
        WATERMARK_VERTALIGN_CENTER,
        WATERMARK_VERTALIGN_BOTTOM
    }
}
