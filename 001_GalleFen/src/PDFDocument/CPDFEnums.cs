/*
 * Enumerations for saving mode, permission level, PDF and PDF/A conformance type, and page
 * background type and alignment; they carry only integer values and no behavior.
 */
namespace GalleFen.PDFDocument
{
    /// <summary>
    /// Numbering starts at 1, so CPDFDocumentSaveNoIncremental is 2 and
    /// CPDFDocumentSaveRemoveSecurity is 3; a value of 0 matches no member.
    /// </summary>
    internal enum CPDFDocumentSaveType
    {
        CPDFDocumentSaveIncremental = 1,
        CPDFDocumentSaveNoIncremental,
        CPDFDocumentSaveRemoveSecurity
    }

    internal enum CPDFPermissions
    {
        PermissionsNone,
        PermissionsUser,
        PermissionsOwner
    }
    public enum CPDFType
    {
        CPDFTypePDF,
        CPDFTypePDFA1a,
        CPDFTypePDFA1b,
        CPDFTypePDFA2a,
        CPDFTypePDFA2u,
        CPDFTypePDFA2b,
        CPDFTypePDFA3a,
        CPDFTypePDFA3u,
        CPDFTypePDFA3b,
    }

    public enum C_Background_Type
    {
        /// <summary>
        /// Unknown is -1, so the known members keep 0-based values: color is 0 and image is 1.
        /// </summary>
        BG_TYPE_UNKNOWN = -1,
        BG_TYPE_COLOR,
        BG_TYPE_IMAGE,

    }

    public enum C_Background_Horizalign
    {
        BG_HORIZALIGN_UNKNOWN = -1,
        BG_HORIZALIGN_LEFT,
        BG_HORIZALIGN_CENTER,
        BG_HORIZALIGN_RIGHT
    }

    public enum C_Background_Vertalign
    {
        BG_VERTALIGN_UNKNOWN = -1,
        BG_VERTALIGN_TOP,
        BG_VERTALIGN_CENTER,
        BG_VERTALIGN_BOTTOM

    }
}
