using GalleFen.NativeMethod;
using GalleFen.PDFAnnotation;
using GalleFen.PDFAnnotation.Form;

namespace GalleFen.DigitalSign
{
    /// <summary>
    /// Represents information about a PDF digital signature modification.
    /// </summary>
    public class CPDFModifyInfo
    {
        //
        // Summary:
        //     Gets or sets the type of modify information.
        public CPDFModifyType Type { get; internal set; } = 0;
        //
        // Summary:
        //     Gets or sets the page index for the modify information.
        public int PageIndex { get; internal set; } = 0;
        //
        // Summary:
        //     Gets or sets the annotation type for the modify information.
        //
        // Value:
        //     see C_ANNOTATION_TYPE for details.
        public C_ANNOTATION_TYPE AnnotationType { get; internal set; }
        //
        // Summary:
        //     Gets or sets the form widget type.
        //
        // Value:
        //     see C_WIDGET_TYPE for details
        public C_WIDGET_TYPE FormType { get; internal set; }
        //
        // Summary:
        //     Gets or sets detailed information about the modification.
        public string Info { get; internal set; } = null;
    }
}
