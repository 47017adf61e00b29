/*
 * Erases parts of freehand ink annotations with a circular brush. Each DrawRaw paints the brush at
 * CurrentPoint and asks every unlocked FreehandAnnot on the page to erase points inside the
 * brush's square bounds. Touched annotations are kept in EraseInkDicts with their arguments from
 * before their first erase, and ones removed entirely move to DelInkDicts. ProcessSave turns both
 * dictionaries into undo history and sync events, then clears them. Erasing and notification need
 * PageView to be set.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using GalleFen.PDFDocument;
using GalleFen.PDFPage;
using GalleFen.Import;
using GalleFen.PDFAnnotation;
using MiveVo.AnnotEvent;
using MiveVo.PdfViewer;
namespace MiveVo
{
    class EraseCreate : Tool
    {
        public SolidColorBrush FillBrush;
        public Pen DrawPen;
        private double PenThickness;
        /// <summary>
        /// Brush radius, recomputed on each draw as three times the eraser thickness.
        /// </summary>
        private double DrawWidth;
        public PagesViewer PageView;
        /// <summary>
        /// Maps each partly erased annotation to its arguments before the first erase of the
        /// stroke, used as the undo baseline.
        /// </summary>
        protected Dictionary<FreehandAnnot, AnnotHandlerEventArgs> EraseInkDicts = new Dictionary<FreehandAnnot, AnnotHandlerEventArgs>();
        private Dictionary<FreehandAnnot, AnnotHandlerEventArgs> DelInkDicts = new Dictionary<FreehandAnnot, AnnotHandlerEventArgs>(); //被删除了的Free对象
        public EraseCreate(AnnotHandlerEventArgs Args) : base(Args)
        {
            EraseArgs argsTemp = Args as EraseArgs;
            FillBrush = new SolidColorBrush(argsTemp.UIFillColor);
            PenThickness = argsTemp.Thickness;
            DrawPen = new Pen(new SolidColorBrush(argsTemp.UIBorderColor), PenThickness);
        }

        protected override void DrawRaw()
        {
            EraseArgs argsTemp = AnnotArgs as EraseArgs;

            // For example, Thickness 5 gives radius 15 and a 30 by 30 square around the point.
            DrawWidth = argsTemp.Thickness * 3;
            Rect BrushRect = new Rect(CurrentPoint.X - DrawWidth, CurrentPoint.Y - DrawWidth, DrawWidth * 2, DrawWidth * 2);
            this.DrawContext?.DrawEllipse(FillBrush, null, new Point(CurrentPoint.X, CurrentPoint.Y), DrawWidth, DrawWidth);

            if (PageView != null)
            {
                var annots = PageView.GetPageAnnots<FreehandAnnot>(PageIndex);
                foreach (var annot in annots)
                {
                    if (!annot.AnnotLocked)
                    {
                        // Captured before ErasePoint so it holds the pre-erase state.
                        AnnotHandlerEventArgs curArgs = annot.GetAnnotEventArgs();

                        Dictionary<AnnotAttrib, object> changeAttrib = annot.GetAnnotAttrib();
                        // The delete event is prepared before erasing, in case this erase removes
                        // the whole annotation.
                        AnnotEditEvent annotEdit = new AnnotEditEvent();
                        annotEdit.ChangedAttribs = changeAttrib; ;
                        annotEdit.EditAction = ActionType.Del;
                        annotEdit.EditAnnotArgs = annot.GetAnnotEventArgs();
                        annotEdit.AnnotIndex = annot.AnnotIndex;

                        // Moves the brush square into page-relative units: DPI-adjust, subtract
                        // the page origin, add the crop offset times zoom, e.g. 300,
                        // PageBound.Left 100, CropLeft 10 and zoom 2 give 220.
                        Rect tempRect = new Rect(Helpers.GetDpiRelatedNum(BrushRect.Left) - PageBound.Left + CropLeft * ZoomFactor,
                                           Helpers.GetDpiRelatedNum(BrushRect.Top) - PageBound.Top + CropTop * ZoomFactor, Helpers.GetDpiRelatedNum(BrushRect.Width), Helpers.GetDpiRelatedNum(BrushRect.Height));

                        // The code treats -1 as no points hit, 1 as the whole annotation needing
                        // removal, and other values as a partial erase.
                        int res = annot.ErasePoint(tempRect);
                        if (res != -1)
                        {
                            // Only the first snapshot is kept, so later erases in the same stroke
                            // do not overwrite the baseline.
                            if (!EraseInkDicts.ContainsKey(annot))
                            {
                                EraseInkDicts[annot] = curArgs;
                            }
                            if (res == 1)
                            {
                                AnnotHandlerEventArgs returnArgs = null;

                                // On successful removal the delete is announced at once and the
                                // snapshot moves to DelInkDicts.
                                if (PageView.RemovePageAnnot(this.PageIndex, annot.AnnotIndex, out returnArgs))
                                {
                                    PageView.InvokeAnnotEditHandler(new List<AnnotEditEvent>() { annotEdit });
                                    DelInkDicts[annot] = EraseInkDicts[annot];

                                }
                                // Dropped even if removal failed, so no Modify history is made for
                                // it.
                                EraseInkDicts.Remove(annot);
                            }
                        }
                    }
                }
            }
        }

        public override bool ProcessSave()
        {
            List<AnnotHandlerEventArgs> eraseArgs = new List<AnnotHandlerEventArgs>();

            UndoHistoryItemGroup itemsGroup = new UndoHistoryItemGroup();
            List<AnnotEditEvent> editEvents = new List<AnnotEditEvent>();


            // Each partly erased annotation gets a Modify history item pairing its cloned baseline
            // with its current arguments, added both to the annotation and to one shared group.
            foreach (var item in EraseInkDicts.Keys)
            {
                UndoHistoryItem historyItem = new UndoHistoryItem();
                historyItem.DataPrev = EraseInkDicts[item].Clone();
                FreehandAnnotArgs argsTemp = (FreehandAnnotArgs)item.GetAnnotEventArgs();
                historyItem.DataCurrent = argsTemp;
                historyItem.Action = ActionType.Modify;
                item.AddChange(historyItem);
                itemsGroup.HistoryItemList.AddCheck(historyItem);
                eraseArgs.Add(item.GetAnnotEventArgs());

            }
            //undo 被擦除的笔记

            if (EraseInkDicts.Keys.Count > 0 && PageView != null)
            {
                //invoke AnnotSync
                AnnotSyncEvent annotSyncEvent = new AnnotSyncEvent();
                // A single sync event carries all modified annotations and the shared history
                // group.
                annotSyncEvent.AnnotEvent = AnnotAttribEvent.GetAnnotAttribEvent(EraseInkDicts.Keys.ToList<VisualElement>());
                annotSyncEvent.HistoryItemGroup = itemsGroup;
                PageView.InvokeAnnotSyncChanged(annotSyncEvent);
            }

            // For deleted annotations both history sides are the pre-erase snapshot, and the item
            // goes straight to the page's UndoManager.
            foreach (var item in DelInkDicts.Keys)
            {
                UndoHistoryItem historyItem = new UndoHistoryItem();
                historyItem.DataPrev = DelInkDicts[item].Clone();
                historyItem.DataCurrent = DelInkDicts[item].Clone();
                historyItem.Action = ActionType.Del;
                if (PageView != null)
                {
                    PageView.UndoManager.AddChange(historyItem);
                }

                AnnotEditEvent annotEdit = new AnnotEditEvent();
                annotEdit.ChangedAttribs = DelInkDicts[item].GetAnnotAttrib();
                annotEdit.EditAction = ActionType.Del;
                annotEdit.EditAnnotArgs = DelInkDicts[item].Clone();
                annotEdit.AnnotIndex = DelInkDicts[item].AnnotIndex;
                editEvents.Add(annotEdit);

            }

            // A second sync event carries only the deletions.
            if (editEvents.Count > 0 && PageView != null)
            {
                PageView.InvokeAnnotSyncChanged(new AnnotSyncEvent() { EditEventList = editEvents });
            }


            // Cleared so the next stroke starts with no baselines.
            EraseInkDicts.Clear();
            DelInkDicts.Clear();
            // Always returns false, even after recording changes.
            return false;
        }
    }

}
