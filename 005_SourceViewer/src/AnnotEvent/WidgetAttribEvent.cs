/*
 * Builds attribute events for selected form-field widgets. The list overload keeps only the
 * attribute keys shared by every selected widget, records the first widget's type, and collects
 * each widget's handler arguments. The single-argument overload wraps one set of arguments with a
 * given dictionary and marks every key as changed. Both look up the PagesViewer as the visual
 * parent of an annotation visual, and both return null on empty or null input.
 */
using GalleFen.PDFAnnotation.Form;
using MiveVo.AnnotView;
using MiveVo.PdfViewer;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace MiveVo.AnnotEvent
{
    public class WidgetAttribEvent:AnnotAttribEvent
    {
        public C_WIDGET_TYPE WidgeType { get; private set; }
        internal static WidgetAttribEvent GetWidgetAttribEvent(List<WidgetView> selectAnnotList)
        {
            if (selectAnnotList.Count > 0)
            {
                WidgetAttribEvent annotEvent = new WidgetAttribEvent();
                annotEvent.Attribs = selectAnnotList[0].GetAnnotAttrib();
                // The widget type comes from the first selected widget only.
                annotEvent.WidgeType = ((selectAnnotList[0].AnnotCore as CPDFWidget) as CPDFWidget).WidgeType;
                annotEvent.AnnotItemsList.AddCheck(selectAnnotList[0].GetAnnotEventArgs());
                for (int i = 1; i < selectAnnotList.Count; i++)
                {
                    var attrib = selectAnnotList[i].GetAnnotAttrib();
                    // Keys are copied to an array because removing entries while enumerating a
                    // dictionary throws. First {A,B,C} and second {A,C} leave {A,C}.
                    foreach (var iKey in annotEvent.Attribs.Keys.ToArray())
                    {
                        if (!attrib.ContainsKey(iKey))
                        {
                            annotEvent.Attribs.Remove(iKey);
                        }
                    }
                    annotEvent.AnnotItemsList.AddCheck(selectAnnotList[i].GetAnnotEventArgs());
                }
                if(annotEvent.AnnotItemsList.Count>0)
                {
                    AnnotHandlerEventArgs firstItemEvent = annotEvent.AnnotItemsList[0];
                    if (firstItemEvent != null && firstItemEvent.AnnotVisual != null)
                    {
                        // The viewer is found from the first selected widget's visual.
                        annotEvent.pagesViewer = VisualTreeHelper.GetParent(selectAnnotList[0].GetAnnotEventArgs().AnnotVisual) as PagesViewer;
                    }
                }
                return annotEvent;
            }
            return null;
        }
        internal static WidgetAttribEvent GetWidgetAttribEvent(AnnotHandlerEventArgs annotArgs, Dictionary<AnnotAttrib, object> annotAttrib)
        {
            if (annotArgs == null)
            {
                return null;
            }
            WidgetAttribEvent annotEvent = new WidgetAttribEvent();
            // The dictionary is kept by reference, so later UpdateAttrib calls write into the
            // caller's dictionary.
            annotEvent.Attribs = annotAttrib;
            annotEvent.AnnotItemsList.AddCheck(annotArgs);
            // Every key is marked changed, so UpdateAnnot applies all of them without needing
            // UpdateAttrib calls.
            foreach (var item in annotAttrib.Keys)
            {
                annotEvent.ChangedAttribList.Add(item);
            }
            if (annotArgs.AnnotVisual != null)
            {
                annotEvent.pagesViewer = VisualTreeHelper.GetParent(annotArgs.AnnotVisual) as PagesViewer;
            }
            return annotEvent;
        }
    }
}
