/*
 * Turns a finished drag into an edit-object selection: image or text edit visuals whose paint
 * rectangle meets the dragged rectangle are added once each to the page view's multi-select list,
 * then the page view processes that selection.
 */
using GalleFen.PDFAnnotation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace MiveVo.AnnotEdit
{
    internal class SelectEditTool : SelectTool
    {
        public SelectEditTool(AnnotEvent.AnnotHandlerEventArgs Args) : base(Args)
        {
        }

        public override Boolean ProcessSave()
        {
            if (PageView != null)
            {
                Rect rect = new Rect(mLeft, mUp, (mRight - mLeft), (mDown - mUp));
                // Images are listed before text, so with multi-select off the first intersecting
                // image wins over any text.
                List<BaseEditVisual> AllEdit = new List<BaseEditVisual>();
                if (PageView.ImageEditControlList != null && PageView.ImageEditControlList.Count > 0)
                {
                    AllEdit.AddRange(PageView.ImageEditControlList);
                }
                if (PageView.TextEditControlList != null && PageView.TextEditControlList.Count > 0)
                {
                    AllEdit.AddRange(PageView.TextEditControlList);
                }
                foreach (BaseEditVisual item in AllEdit)
                {
                    if (rect.IntersectsWith(Helpers.GetDpiUnrelatedRect(item.PaintRect)))
                    {
                        if (!PageView.MultiSelectEditList.Contains(item))
                        {
                            PageView.MultiSelectEditList.Add(item);
                        }
                        if (PageView.EnableMultiSelectEdit == false)
                        {
                            break;
                        }
                    }
                }
                // Runs even when nothing intersected, and the method always returns false.
                PageView.PDFEditMultiSelectProcess();
            }
            return false;
        }

        /// <summary>
        /// The empty override keeps the base Created logic from running.
        /// </summary>
        public override void Created()
        {
            //do nothing
        }
    }
}
