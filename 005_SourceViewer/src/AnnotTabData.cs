using MiveVo.PdfViewer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace MiveVo
{
    /// <summary>
    /// Data of hover widget.
    /// </summary>
    public class WidgetTabData
    {
        /// <summary>
        /// Drawing context.
        /// </summary>
        public DrawingContext DrawContext { get; internal set; } = null;
        /// <summary>
        /// Location to be drawn
        /// </summary>
        public Rect PaintRect { get; internal set; }
        /// <summary>
        /// Actual location
        /// </summary>
        public Rect BoundRect { get; internal set; }
        /// <summary>
        /// Whether tab key focus needs the left mouse button to be clicked.
        /// True, the tab focus passes, and you need to click the mouse to pass the currently selected rich text or input text box. False, that is, the checkbox and drop-down box options are directly Change on tab key.
        /// </summary>
        public Boolean NeedHitClick { get; internal set; } = false;
        internal VisualElement WidgetAnnot { get; set; } = null;

        internal PagesViewer PageView { get; set; } = null;

        public void ActiveFillForm()
        {
            if (WidgetAnnot == null || PageView == null)
            {
                return;
            }
            if(WidgetAnnot.GetAnnotEventArgs().EventType != AnnotEvent.AnnotArgsType.WidgetViewForm)
            {
                return;
            }
            List<GalleFen.PDFAnnotation.Form.C_WIDGET_TYPE> cwidgets = new List<GalleFen.PDFAnnotation.Form.C_WIDGET_TYPE>{GalleFen.PDFAnnotation.Form.C_WIDGET_TYPE.WIDGET_CHECKBOX
        , GalleFen.PDFAnnotation.Form.C_WIDGET_TYPE.WIDGET_RADIOBUTTON
        , GalleFen.PDFAnnotation.Form.C_WIDGET_TYPE.WIDGET_COMBOBOX};
            var widge = WidgetAnnot as AnnotEvent.WidgetView;
            if (cwidgets.Contains(widge.WidgeType))
            {
                var point = new Point(WidgetAnnot.PaintRect.Left + WidgetAnnot.PaintRect.Width / 2, WidgetAnnot.PaintRect.Top + WidgetAnnot.PaintRect.Height / 2);
                point = Helpers.GetDpiUnrelatedPoint(point);
                widge.IsFormFill = PageView.MouseMode == MouseModes.FormEditTool ? false : true;
                widge.HandleAnnotPress(point);
            }

            
        }
    }
}
