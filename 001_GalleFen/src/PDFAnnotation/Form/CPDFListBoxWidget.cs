using GalleFen.PDFPage;
using System;

namespace GalleFen.PDFAnnotation.Form
{
    /// <summary>
    /// List box form field.
    /// </summary>
    public class CPDFListBoxWidget : CPDFWidgetItems
    {
        internal CPDFListBoxWidget(CPDFPage page, IntPtr annotPtr) : base(page, annotPtr, C_WIDGET_TYPE.WIDGET_LISTBOX)
        {
        }
    }
}
