/*
 * Lists widget kinds, check-box styles and text-field kinds; C_WIDGET_TYPE gives every value
 * explicitly, with -1 for none and 255 for unknown.
 */
using GalleFen.Utils;

namespace GalleFen.PDFAnnotation.Form
{
    public enum C_WIDGET_TYPE
    {

        WIDGET_NONE = -1,
        WIDGET_PUSHBUTTON = 0,
        WIDGET_CHECKBOX = 1,
        WIDGET_RADIOBUTTON = 2,
        WIDGET_TEXTFIELD = 3,
        WIDGET_COMBOBOX = 4,
        WIDGET_LISTBOX = 5,
        WIDGET_SIGNATUREFIELDS = 6,
        WIDGET_UNKNOWN = 255
    };
    public enum C_CHECK_STYLE
    {
        CK_CHECK,
        CK_CIRCLE,
        CK_CROSS,
        CK_DIAMOND,
        CK_SQUARE,
        CK_STAR
    };
    public enum C_TEXTFILED_SPECIAL
    {
        C_TEXTFIELD_NORMAL,
        C_TEXTFIELD_DATE
    };
}
