/*
 * Enumerations for text search flags, page boxes and the kinds of content being edited.
 */
using GalleFen.PDFPage.Edit;

namespace GalleFen.PDFPage
{
    public enum C_Search_Options
    {
        /// <summary>
        /// Case-insensitive is 0, so it holds when no flag is set; the other members are single
        /// bits that can be combined with |.
        /// </summary>
        Search_Case_Insensitive,
        Search_Case_Sensitive = 0x00000001,
        Search_Match_Whole_Word = 0x00000002,
        Search_Consecutive = 0x00000004,
    }

    public enum CPDFDisplayBox
    {
        MediaBox = 0,
        CropBox,
        BleedBox,
        TrimBox,
        ArtBox
    }

    public enum CPDFEditType
    {
        None,
        EditText,
        EditImage,
        /// <summary>
        /// EditText is 1 and EditImage is 2, so their OR gives 3.
        /// </summary>
        EditTextAndImage = EditText | EditImage
    }
}
