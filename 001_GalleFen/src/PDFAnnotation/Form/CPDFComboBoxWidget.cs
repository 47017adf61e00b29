using GalleFen.PDFPage;
using System;

namespace GalleFen.PDFAnnotation.Form
{
    /// <summary>
    /// Combo box form field.
    /// </summary>
    public class CPDFComboBoxWidget : CPDFWidgetItems
    {
        internal CPDFComboBoxWidget(CPDFPage page, IntPtr annotPtr) : base(page, annotPtr, C_WIDGET_TYPE.WIDGET_COMBOBOX)
        {
        }
    }
}
