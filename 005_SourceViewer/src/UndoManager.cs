/*
 * Keeps undo and redo lists of grouped annotation and text-edit changes for a PDF page viewer and
 * replays them through that viewer. AddChange records a group at the end of UndoHistory and
 * empties RedoHistory. Undo and Redo take the last group from one list, apply every item through
 * ApplyChange, and move the group to the other list only when all items succeed. Items find
 * annotations by page and index, so a delete rewrites indices across both lists and the group
 * being handled, and a re-creation swaps the deleted item's negative placeholder for the new real
 * index. After a replay, the collected AnnotEditEvent objects go to the viewer's edit and sync
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using MiveVo.AnnotEvent;
using MiveVo.PdfViewer;

namespace MiveVo
{
    /// <summary>
    /// Raises PropertyChanged for CanUndo, CanRedo and CanSave so bound commands can refresh, and
    /// raises UndoHistoryItemAdded after each AddChange call on the group path.
    /// </summary>
    public class UndoManager : INotifyPropertyChanged
    {

        /// <summary>
        /// Both lists are used as stacks: the last element is the next group to undo or redo, and
        /// Undo and Redo move groups between them.
        /// </summary>
        internal List<UndoHistoryItemGroup> UndoHistory;
        internal List<UndoHistoryItemGroup> RedoHistory;
        /// <summary>
        /// Set only while Undo or Redo is applying a group, so index rewrites and placeholder
        /// checks also reach the group that has just left its list.
        /// </summary>
        private UndoHistoryItemGroup CurrentHistoryItem;
        /// <summary>
        /// Set only during AddChange's item loop, so ExsistDelItem sees placeholders already
        /// assigned inside the group being recorded.
        /// </summary>
        private UndoHistoryItemGroup CurrentAddItem;
        private PagesViewer pageView;

        /// <summary>
        /// Last negative placeholder handed to a deleted annotation. It is restarted from zero
        /// whenever no negative index is left anywhere, so the first one is -1, then -2, and so on.
        /// </summary>
        private int delIndex;
        private bool canSave;

        /// <summary>
        /// The setter raises the notification on every assignment, even when the value does not
        /// change.
        /// </summary>
        public bool CanSave
        {
            get { return canSave; }
            set
            {
                canSave = value;
                OnPropertyChanged("CanSave");
            }
        }

        /// <summary>
        /// Both are computed from the list counts. Any code that changes a list must raise the
        /// matching notification itself, as Undo, Redo, AddChange and the clear methods do.
        /// </summary>
        public bool CanRedo => RedoHistory.Count > 0;
        public bool CanUndo => UndoHistory.Count > 0;

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<bool> UndoHistoryItemAdded;
        /// <summary>
        /// EnableRecord false makes AddChange empty both lists. The other two flags drop Add or Del
        /// items when recording, and make ApplyChange fail on such items during a replay.
        /// </summary>
        internal bool EnableAddRecord = true;
        internal bool EnableDelRecord = true;
        internal bool EnableRecord = true;

        /// <summary>
        /// Filled by the Apply methods during one Undo or Redo and keyed by history item, so each
        /// item sends at most one event. It is cleared at the start of each replay.
        /// </summary>
        private Dictionary<UndoHistoryItem, AnnotEditEvent> annotEditNotifyList = new Dictionary<UndoHistoryItem, AnnotEditEvent>();
        internal UndoManager(PagesViewer viewer)
        {
            pageView = viewer;
            UndoHistory = new List<UndoHistoryItemGroup>();
            RedoHistory = new List<UndoHistoryItemGroup>();
            canSave = false;
        }

        /// <summary>
        /// Wraps a single item in a new group and records it through the group overload. The flag
        /// checks here repeat the ones in that overload, so a filtered item never creates a group.
        /// </summary>
        internal void AddChange(UndoHistoryItem historyItem)
        {
            // With recording off, any existing history is discarded rather than kept, because
            // later changes would leave the stored indices stale.
            if (!EnableRecord)
            {
                if (UndoHistory.Count > 0)
                {
                    UndoHistory.Clear();
                }
                if (RedoHistory.Count > 0)
                {
                    RedoHistory.Clear();
                }
                return;
            }
            if (historyItem.Action == ActionType.Add && !EnableAddRecord)
            {
                return;
            }
            if (historyItem.Action == ActionType.Del && !EnableDelRecord)
            {
                return;
            }
            var itemGroup = new UndoHistoryItemGroup();
            itemGroup.HistoryItemList.AddCheck(historyItem);
            AddChange(itemGroup);
        }

        /// <summary>
        /// Records a group. Stamp data is reduced first, then each Del item has its index rewritten
        /// in existing history and inside this group. The group is pushed only if items remain
        /// after filtering.
        /// </summary>
        internal void AddChange(UndoHistoryItemGroup itemGroup)
        {
            bool ReplaceText = false;
            if (!EnableRecord)
            {
                if (UndoHistory.Count > 0)
                {
                    UndoHistory.Clear();
                }
                if (RedoHistory.Count > 0)
                {
                    RedoHistory.Clear();
                }
                return;
            }

            #region For fixing stamp image size whose cause program crash

            // Runs before anything is stored, so both snapshots held in history already carry the
            // reduced stamp data.
            ReduceStampImage(itemGroup);

            #endregion

            // Exposes the group to ExsistDelItem while its items are processed. Without this, a
            // second Del in the same group could reset delIndex and reuse a placeholder already
            // given out.
            CurrentAddItem = itemGroup;
            // Iterates over a snapshot because filtered items are removed from the list inside the
            // loop.
            foreach (UndoHistoryItem historyItem in itemGroup.HistoryItemList.ToArray())
            {
                if (historyItem.Action == ActionType.Add && !EnableAddRecord)
                {
                    itemGroup.HistoryItemList.Remove(historyItem);
                }
                // A Del still shifts indices even when EnableDelRecord later drops it. The
                // annotation is gone from the page either way, so the remaining history must
                // match.
                if (historyItem.Action == ActionType.Del)
                {
                    // The copy keeps the original index. UpdateDelHistoryItemIndex overwrites
                    // historyItem's own index with the placeholder, and UpdateDelIndex then needs
                    // the original index to shift the other items of this group.
                    UndoHistoryItem itemCopy = historyItem.Clone();
                    UpdateDelHistoryItemIndex(historyItem);
                    UpdateDelIndex(itemGroup, itemCopy);

                    if (!EnableDelRecord)
                    {
                        itemGroup.HistoryItemList.Remove(historyItem);
                    }
                }
                if (historyItem.Action == ActionType.TextEdit && historyItem.IsReplaceText)
                {
                    ReplaceText = true;
                }
            }
            CurrentAddItem = null;
            // A group emptied by filtering is not stored, and RedoHistory is kept in that case.
            if (itemGroup.HistoryItemList.Count > 0)
            {
                UndoHistory.Add(itemGroup);
                RedoHistory.Clear();

                OnPropertyChanged("CanRedo");
                OnPropertyChanged("CanUndo");

                CanSave = true;
            }
            // Raised even when nothing was stored. The flag is true if any TextEdit item in the
            // group is marked IsReplaceText.
            UndoHistoryItemAdded?.Invoke(this, ReplaceText);
        }

        /// <summary>
        /// Adjusts one group after historyItem's annotation is deleted. Other items on the same
        /// page with a higher index move down by one, and items with the same index receive the
        /// current placeholder. Example: deleting index 3 on page 2 turns 5 into 4 and 3 into
        /// delIndex, such as -1, while 1 stays 1.
        /// </summary>
        private void UpdateDelIndex(UndoHistoryItemGroup itemGroup, UndoHistoryItem historyItem)
        {
            foreach (UndoHistoryItem history in itemGroup.HistoryItemList)
            {
                if (history.DataCurrent != null &&
                    history.DataCurrent.PageIndex == historyItem.DataCurrent.PageIndex)
                {
                    // DataPrev is aligned with DataCurrent so both snapshots keep pointing at the
                    // same annotation.
                    if (history.DataCurrent.AnnotIndex > historyItem.DataCurrent.AnnotIndex)
                    {
                        history.DataCurrent.AnnotIndex -= 1;
                        if (history.DataPrev != null)
                        {
                            history.DataPrev.AnnotIndex = history.DataCurrent.AnnotIndex;
                        }
                    }
                    else if (history.DataCurrent.AnnotIndex == historyItem.DataCurrent.AnnotIndex)
                    {
                        // Items that referred to the deleted annotation take the placeholder.
                        // UpdateAddIndex can then find them by this value and give them the real
                        // index when the annotation is re-created.
                        history.DataCurrent.AnnotIndex = delIndex;
                        if (history.DataPrev != null)
                        {
                            history.DataPrev.AnnotIndex = delIndex;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hands out the next placeholder and applies the deletion to every stored group and to the
        /// group being replayed. historyItem itself ends up with the placeholder on both snapshots.
        /// Its DataCurrent must be non-null, because UpdateDelIndex reads its page and index.
        /// </summary>
        private void UpdateDelHistoryItemIndex(UndoHistoryItem historyItem)
        {
            // Placeholders only need to be unique among live references, so numbering restarts
            // when none remain. With no negative index anywhere, the next placeholder becomes -1.
            if (!ExsistDelItem())
            {
                delIndex = 0;
            }

            delIndex--;
            foreach (UndoHistoryItemGroup itemGroup in RedoHistory)
            {
                UpdateDelIndex(itemGroup, historyItem);
            }
            foreach (UndoHistoryItemGroup itemGroup in UndoHistory)
            {
                UpdateDelIndex(itemGroup, historyItem);
            }
            // historyItem belongs to CurrentHistoryItem during a replay. A clone is passed so the
            // reference index stays fixed while the loop may rewrite historyItem itself.
            if (CurrentHistoryItem != null)
            {
                UpdateDelIndex(CurrentHistoryItem, historyItem.Clone());
            }

            // Done last, so the comparisons above still see the original index.
            if (historyItem.DataCurrent != null)
            {
                historyItem.DataCurrent.AnnotIndex = delIndex;
            }
            if (historyItem.DataPrev != null)
            {
                historyItem.DataPrev.AnnotIndex = delIndex;
            }
        }

        /// <summary>
        /// Applies a re-creation everywhere: every item on pageIndex whose index equals
        /// prevAnnotIndex, usually a placeholder, takes currentAnnotIndex. Other items are left
        /// untouched.
        /// </summary>
        private void UpdateAddHistoryItemIndex(int pageIndex, int prevAnnotIndex, int currentAnnotIndex)
        {
            foreach (UndoHistoryItemGroup itemGroup in RedoHistory)
            {
                UpdateAddIndex(itemGroup, pageIndex, prevAnnotIndex, currentAnnotIndex);
            }
            foreach (UndoHistoryItemGroup itemGroup in UndoHistory)
            {
                UpdateAddIndex(itemGroup, pageIndex, prevAnnotIndex, currentAnnotIndex);
            }
            if (CurrentHistoryItem != null)
            {
                UpdateAddIndex(CurrentHistoryItem, pageIndex, prevAnnotIndex, currentAnnotIndex);
            }
        }
        /// <summary>
        /// Example: after a deleted annotation with placeholder -2 is re-created as index 4 on page
        /// 1, each item with page 1 and index -2 changes to 4, and its DataPrev index is aligned.
        /// </summary>
        private void UpdateAddIndex(UndoHistoryItemGroup itemGroup, int pageIndex, int prevAnnotIndex, int currentAnnotIndex)
        {
            foreach (UndoHistoryItem history in itemGroup.HistoryItemList)
            {
                if (history.DataCurrent != null &&
                    history.DataCurrent.PageIndex == pageIndex && history.DataCurrent.AnnotIndex == prevAnnotIndex)
                {
                    history.DataCurrent.AnnotIndex = currentAnnotIndex;
                    if (history.DataPrev != null)
                    {
                        history.DataPrev.AnnotIndex = history.DataCurrent.AnnotIndex;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the last group from UndoHistory and applies every item in reverse. The group moves
        /// to RedoHistory only when all items succeed. If any item fails, the group is kept in
        /// neither list.
        /// </summary>
        public void Undo()
        {
            if (CanUndo)
            {
                // The group is removed before its items run, so rewrites made during the replay
                // reach it through CurrentHistoryItem rather than through UndoHistory.
                UndoHistoryItemGroup history = UndoHistory[UndoHistory.Count - 1];
                UndoHistory.Remove(history);
                OnPropertyChanged("CanUndo");

                bool result = true;
                annotEditNotifyList.Clear();
                CurrentHistoryItem = history;
                // Records each item's index before the replay. The replay can turn an index into a
                // placeholder or a new real index, and the events sent afterwards report these
                // recorded values instead.
                Dictionary<UndoHistoryItem, int> saveIndexs = new Dictionary<UndoHistoryItem, int>();
                foreach (UndoHistoryItem historyItem in history.HistoryItemList)
                {
                    if (historyItem.DataCurrent != null)
                    {
                        saveIndexs[historyItem] = historyItem.DataCurrent.AnnotIndex;
                    }
                    else if (historyItem.DataPrev != null)
                    {
                        saveIndexs[historyItem] = historyItem.DataPrev.AnnotIndex;
                    }
                }
                foreach (UndoHistoryItem historyItem in history.HistoryItemList)
                {
                    // The call comes before && so every item is still applied after an earlier
                    // failure; written the other way round, short-circuiting would skip the
                    // remaining items.
                    result = ApplyChange(historyItem) && result;
                }
                CurrentHistoryItem = null;
                // The viewer is repainted and notified only on full success. Selected annotations
                // are cleared before the handlers receive the events.
                if (result)
                {
                    RedoHistory.Add(history);
                    OnPropertyChanged("CanRedo");
                    CanSave = true;
                    pageView?.PaintHighlightAnnot();
                    if (annotEditNotifyList.Count > 0 && pageView != null)
                    {
                        foreach (UndoHistoryItem historyItem in annotEditNotifyList.Keys)
                        {
                            // A negative recorded value is a placeholder and is never reported.
                            // Such an event keeps the index that the Apply method set.
                            if (saveIndexs.ContainsKey(historyItem) && saveIndexs[historyItem] >= 0)
                            {
                                annotEditNotifyList[historyItem].AnnotIndex = saveIndexs[historyItem];
                            }
                        }
                        pageView.ClearSelectAnnots(true);
                        pageView.InvokeAnnotEditHandler(annotEditNotifyList.Values.ToList());
                        pageView.InvokeAnnotSyncChanged(new AnnotSyncEvent() { EditEventList = annotEditNotifyList.Values.ToList() });
                    }
                    pageView?.ClearSelectPDFEdit(true);
                }
            }
        }

        /// <summary>
        /// Mirrors Undo: takes the last group from RedoHistory, replays each item forward, and
        /// moves the group back to UndoHistory only when all items succeed.
        /// </summary>
        public void Redo()
        {
            if (CanRedo)
            {
                // New changes from AddChange empty RedoHistory, so this group is always one that
                // Undo produced.
                UndoHistoryItemGroup history = RedoHistory[RedoHistory.Count - 1];
                RedoHistory.Remove(history);
                OnPropertyChanged("CanRedo");

                bool result = true;
                annotEditNotifyList.Clear();
                CurrentHistoryItem = history;
                Dictionary<UndoHistoryItem, int> saveIndexs = new Dictionary<UndoHistoryItem, int>();
                foreach (UndoHistoryItem historyItem in history.HistoryItemList)
                {
                    if (historyItem.DataCurrent != null)
                    {
                        saveIndexs[historyItem] = historyItem.DataCurrent.AnnotIndex;
                    }
                    else if (historyItem.DataPrev != null)
                    {
                        saveIndexs[historyItem] = historyItem.DataPrev.AnnotIndex;
                    }
                }
                // As in Undo, the call comes first so a failed item does not stop the rest of the
                // group from being applied.
                foreach (UndoHistoryItem historyItem in history.HistoryItemList)
                {
                    result = ApplyChange(historyItem, true) && result;
                }
                CurrentHistoryItem = null;
                if (result)
                {
                    UndoHistory.Add(history);
                    OnPropertyChanged("CanUndo");
                    CanSave = true;

                    pageView?.PaintHighlightAnnot();
                    if (annotEditNotifyList.Count > 0 && pageView != null)
                    {
                        foreach (UndoHistoryItem historyItem in annotEditNotifyList.Keys)
                        {
                            if (saveIndexs.ContainsKey(historyItem) && saveIndexs[historyItem] >= 0)
                            {
                                annotEditNotifyList[historyItem].AnnotIndex = saveIndexs[historyItem];
                            }
                        }

                        pageView.ClearSelectAnnots(true);
                        pageView.InvokeAnnotEditHandler(annotEditNotifyList.Values.ToList());
                        pageView.InvokeAnnotSyncChanged(new AnnotSyncEvent() { EditEventList = annotEditNotifyList.Values.ToList() });
                    }
                    pageView?.ClearSelectPDFEdit(true);
                }
            }
        }

        /// <summary>
        /// Dispatches by action type and returns false for an Add or Del whose recording is
        /// disabled. Any action outside the four handled cases also gives false.
        /// </summary>
        private bool ApplyChange(UndoHistoryItem historyItem, bool isRedo = false)
        {
            if (historyItem.Action == ActionType.Add && !EnableAddRecord)
            {
                return false;
            }
            if (historyItem.Action == ActionType.Del && !EnableDelRecord)
            {
                return false;
            }
            bool result = false;
            switch (historyItem.Action)
            {
                case ActionType.Add:
                    {
                        result = ApplyAddChange(historyItem, isRedo);
                        break;
                    }
                case ActionType.Del:
                    {
                        result = ApplyDelChange(historyItem, isRedo);
                        break;
                    }
                case ActionType.Modify:
                    {
                        result = ApplyModifyChange(historyItem, isRedo);
                        break;
                    }
                case ActionType.TextEdit:
                    {
                        result = ApplyTextEditChange(historyItem, isRedo);
                        break;
                    };
            }
            return result;
        }

        /// <summary>
        /// Undoing a delete re-creates the annotation from DataCurrent. Redoing it removes the
        /// annotation again at its stored index. Either way the index rewrites run so history stays
        /// in line with the page.
        /// </summary>
        private bool ApplyDelChange(UndoHistoryItem historyItem, bool isRedo = false)
        {
            bool result = false;
            int currentIndex = -1;
            // Redo removes the annotation at the index it had after the earlier undo re-created
            // it, then turns references to that index into a fresh placeholder.
            if (isRedo)
            {
                currentIndex = historyItem.DataCurrent.AnnotIndex;
                AnnotHandlerEventArgs annotDelEvent = null;
                result = pageView.RemovePageAnnot(historyItem.DataCurrent.PageIndex, historyItem.DataCurrent.AnnotIndex,
                                                  out annotDelEvent);
                if (result)
                {
                    UpdateDelHistoryItemIndex(historyItem);
                }
            }
            else
            {
                // Keeps the stored index, often a placeholder, before re-creation. The index read
                // back from DataCurrent after the call is treated as the new one, and every
                // reference to the old value is moved to it.
                int prevIndex = historyItem.DataCurrent.AnnotIndex;
                object annot = null;
                result = pageView.CreatePageAnnot(historyItem.DataCurrent.PageIndex, historyItem.DataCurrent,
                                                  out annot);
                if (result)
                {
                    // currentIndex stays -1 when the call fails, and the event below is then not
                    // built.
                    currentIndex = historyItem.DataCurrent.AnnotIndex;
                    UpdateAddHistoryItemIndex(historyItem.DataCurrent.PageIndex, prevIndex, currentIndex);
                }
            }
            if (result)
            {
                if (pageView.MouseMode == MouseModes.PDFEdit)
                {
                    pageView.LastRenderImage = null;
                    pageView.LastViewImage = null;
                    pageView.LastViewRect = Rect.Empty;
                    pageView.InvalidateVisual();
                }
                AnnotEditEvent annotEditEvent = new AnnotEditEvent();
                annotEditEvent.ChangedAttribs = historyItem.DataCurrent.GetAnnotAttrib();
                // The event describes what happened on the page: an undone delete is reported as
                // an Add, and a redone delete as a Del.
                annotEditEvent.EditAction = isRedo ? ActionType.Del : ActionType.Add;
                annotEditEvent.EditAnnotArgs = historyItem.DataCurrent;
                annotEditEvent.AnnotIndex = currentIndex;
                annotEditNotifyList[historyItem] = annotEditEvent;
            }
            return result;
        }

        /// <summary>
        /// Mirror of ApplyDelChange: undoing an add removes the annotation and hands out a
        /// placeholder, and redoing it re-creates the annotation and resolves that placeholder to
        /// the new index.
        /// </summary>
        private bool ApplyAddChange(UndoHistoryItem historyItem, bool isRedo = false)
        {
            bool result = false;
            int currentIndex = -1;
            if (isRedo)
            {
                int prevIndex = historyItem.DataCurrent.AnnotIndex;
                object annot = null;
                result = pageView.CreatePageAnnot(historyItem.DataCurrent.PageIndex, historyItem.DataCurrent,
                                                  out annot);
                if (result)
                {
                    currentIndex = historyItem.DataCurrent.AnnotIndex;
                    UpdateAddHistoryItemIndex(historyItem.DataCurrent.PageIndex, prevIndex, currentIndex);
                }
            }
            else
            {
                currentIndex = historyItem.DataCurrent.AnnotIndex;
                AnnotHandlerEventArgs annotDelEvent = null;
                result = pageView.RemovePageAnnot(historyItem.DataCurrent.PageIndex, historyItem.DataCurrent.AnnotIndex,
                                                  out annotDelEvent);
                if (result)
                {
                    UpdateDelHistoryItemIndex(historyItem);
                }
            }
            if (result)
            {
                if (pageView.MouseMode == MouseModes.PDFEdit)
                {
                    pageView.LastRenderImage = null;
                    pageView.LastViewImage = null;
                    pageView.LastViewRect = Rect.Empty;
                    pageView.InvalidateVisual();
                }

                AnnotEditEvent annotEditEvent = new AnnotEditEvent();
                annotEditEvent.ChangedAttribs = historyItem.DataCurrent.GetAnnotAttrib();
                // The reported action is the page effect, so an undone Add is reported as a Del.
                annotEditEvent.EditAction = isRedo ? ActionType.Add : ActionType.Del;
                annotEditEvent.EditAnnotArgs = historyItem.DataCurrent;
                annotEditEvent.AnnotIndex = currentIndex;
                annotEditNotifyList[historyItem] = annotEditEvent;
            }
            return result;
        }

        /// <summary>
        /// Restores DataPrev on undo or DataCurrent on redo onto an existing annotation, matched by
        /// page and index. It returns false if the page element, the annotation data or a visual of
        /// the same type cannot be found.
        /// </summary>
        private bool ApplyModifyChange(UndoHistoryItem historyItem, bool isRedo = false)
        {
            if (pageView.renderViewer == null)
            {
                return false;
            }
            PageElement element =
                pageView.renderViewer.PageElementList.Where(
                    x => x.PageIndex == historyItem.DataCurrent.PageIndex).FirstOrDefault();

            if (element == null)
            {
                return false;
            }
            // The annotation list of the page element is bound only when empty, so annotations can
            // still be found on a page whose list is not yet filled.
            if (element.AnnotCoreList.Count == 0)
            {
                element.BindPageAnnotCoreList(pageView.Document);
            }
            AnnotData dataAnnot =
                element.AnnotCoreList.Where(x => x.AnnotIndex == historyItem.DataCurrent.AnnotIndex).FirstOrDefault();
            if (dataAnnot == null)
            {
                return false;
            }

            bool isContains = true;
            VisualElement annotView =
                pageView.GetPageAnnotByIndex<VisualElement>(historyItem.DataCurrent.PageIndex,
                                                            historyItem.DataCurrent.AnnotIndex);
            // With no live visual for the annotation, a temporary one is built from the annotation
            // data. It keeps the selected look if the annotation is in the multi-select list, and
            // the rebuild below is skipped for it.
            if (annotView == null)
            {
                isContains = false;
                annotView = VisualElement.Create(dataAnnot.Annot, dataAnnot.AnnotIndex);

                if (pageView.MultiSelectAnnotList.Count > 0)
                {
                    VisualElement multiSelectAnnot =
                        pageView.MultiSelectAnnotList.Where(x => x.PageIndex == dataAnnot.PageIndex
                                                                 && x.AnnotIndex == dataAnnot.AnnotIndex).
                            FirstOrDefault();
                    if (multiSelectAnnot != null)
                    {
                        annotView.StatueActive = ActiveStatue.Actived;
                    }
                }
            }

            // A snapshot of a different visual type cannot be applied to this annotation, so the
            // item fails.
            if (annotView.GetType() != historyItem.DataCurrent.AnnotVisual.GetType())
            {
                return false;
            }

            // IsUpdateInternal is set on the chosen snapshot before it is applied. The rectangle
            // goes to both the visual and the stored annotation data so they stay in step.
            AnnotHandlerEventArgs annotEvent =
                isRedo ? historyItem.DataCurrent : historyItem.DataPrev;
            annotEvent.IsUpdateInternal = true;
            annotView.UpdateAnnotRect(annotEvent.ClientRect);
            dataAnnot.ClientRect.ClientRect = annotEvent.ClientRect;

            // In PDFEdit mode the cached render images are dropped and the whole view is redrawn,
            // so the targeted rebuild is not needed.
            if (pageView.MouseMode == MouseModes.PDFEdit)
            {
                pageView.LastRenderImage = null;
                pageView.LastViewImage = null;
                pageView.LastViewRect = Rect.Empty;
                isContains = false;
                pageView.InvalidateVisual();
            }

            // Only a visual that was already on screen has the page's annotation views and the
            // render list rebuilt.
            if (isContains)
            {
                element.BindAnnotsView(pageView.Document, pageView.ZoomFactor, element.RenderTask);
                pageView.renderViewer.BuildRenderAnnot(pageView, pageView.jobTaskList.Job, ref pageView.MultiSelectAnnotList);
            }
            // Drawing is requested only for a visual that belongs to the rebuilt page view.
            annotEvent.IsNeedDraw = isContains;
            if (annotView is WidgetView)
            {
                (annotView as WidgetView).CurrentPageView = pageView;
            }
            annotView.UpdateAnnotInternal(annotEvent);

            AnnotEditEvent annotEditEvent = new AnnotEditEvent();
            annotEditEvent.ChangedAttribs = annotEvent.GetAnnotAttrib();
            annotEditEvent.EditAction = ActionType.Modify;
            annotEditEvent.EditAnnotArgs = annotView.GetAnnotEventArgs();
            annotEditEvent.AnnotIndex = annotEditEvent.EditAnnotArgs.AnnotIndex;
            annotEditNotifyList[historyItem] = annotEditEvent;
            return true;
        }

        /// <summary>
        /// Hands the step to the item's own EditPage, then marks the page element for reload and
        /// stops the caret on each selected text-edit visual. The view is always invalidated, while
        /// RebuildAnnot is set only on success. An item with no EditPage returns false and touches
        /// nothing.
        /// </summary>
        private bool ApplyTextEditChange(UndoHistoryItem historyItem, bool isRedo = false)
        {
            bool result = false;
            if (historyItem != null && historyItem.EditPage != null)
            {
                if (isRedo)
                {
                    result = historyItem.EditPage.Redo();
                }
                else
                {
                    result = historyItem.EditPage.Undo();
                }
                if (pageView != null && pageView.renderViewer != null)
                {
                    var pageElements = pageView.renderViewer.PageElementList;
                    // The page index is range-checked, so an item for a page with no element only
                    // skips the reload flag.
                    if (pageElements.Count > historyItem.PageIndex && historyItem.PageIndex >= 0)
                        pageElements[historyItem.PageIndex].ForceLoad = true;
                }

                // After the text changes, a running caret timer is stopped and the caret hidden,
                // so no caret is drawn at a position from before the change.
                foreach (BaseEditVisual editVisual in pageView.MultiSelectEditList)
                {
                    if (editVisual.EditType == GalleFen.PDFPage.CPDFEditType.EditText)
                    {
                        TextEditVisual textEditVisual = editVisual as TextEditVisual;
                        (editVisual as TextEditVisual).DrawTextCaret?.StopTimer();
                        textEditVisual.DrawTextCaret?.Draw(true);
                        textEditVisual.CaretHeight = 0;
                        textEditVisual.isDrawCaret = false;
                    }
                }

                if (result)
                {
                    pageView.RebuildAnnot = true;
                }
                pageView.LastViewRect = Rect.Empty;
                pageView.InvalidateVisual();
            }
            return result;
        }
        /// <summary>
        /// Returns true if any item in either list, in the group being recorded or in the group
        /// being replayed has a negative index, meaning some placeholder is still in use.
        /// DataCurrent is checked first; DataPrev is checked only when DataCurrent is null or
        /// non-negative.
        /// </summary>
        private bool ExsistDelItem()
        {
            foreach (UndoHistoryItemGroup itemGroup in RedoHistory)
            {
                foreach (UndoHistoryItem historyItem in itemGroup.HistoryItemList)
                {
                    if (historyItem.DataCurrent != null && historyItem.DataCurrent.AnnotIndex < 0)
                    {
                        return true;
                    }
                    else if (historyItem.DataPrev != null && historyItem.DataPrev.AnnotIndex < 0)
                    {
                        return true;
                    }
                }
            }
            foreach (UndoHistoryItemGroup itemGroup in UndoHistory)
            {
                foreach (UndoHistoryItem historyItem in itemGroup.HistoryItemList)
                {
                    if (historyItem.DataCurrent != null && historyItem.DataCurrent.AnnotIndex < 0)
                    {
                        return true;
                    }
                    else if (historyItem.DataPrev != null && historyItem.DataPrev.AnnotIndex < 0)
                    {
                        return true;
                    }
                }
            }

            // Covers Del items already processed earlier in the same AddChange call.
            if (CurrentAddItem != null)
            {
                foreach (UndoHistoryItem historyItem in CurrentAddItem.HistoryItemList)
                {
                    if (historyItem.DataCurrent != null && historyItem.DataCurrent.AnnotIndex < 0)
                    {
                        return true;
                    }
                    else if (historyItem.DataPrev != null && historyItem.DataPrev.AnnotIndex < 0)
                    {
                        return true;
                    }
                }
            }
            if (CurrentHistoryItem != null)
            {
                foreach (UndoHistoryItem historyItem in CurrentHistoryItem.HistoryItemList)
                {
                    if (historyItem.DataCurrent != null && historyItem.DataCurrent.AnnotIndex < 0)
                    {
                        return true;
                    }
                    else if (historyItem.DataPrev != null && historyItem.DataPrev.AnnotIndex < 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Empties both lists and notifies bindings. CanSave and delIndex are left as they are.
        /// </summary>
        public void ClearHistory()
        {
            UndoHistory.Clear();
            RedoHistory.Clear();
            OnPropertyChanged("CanRedo");
            OnPropertyChanged("CanUndo");
        }
        /// <summary>
        /// Removes every TextEdit item from both lists and drops groups left empty, keeping the
        /// order of the rest. Snapshots are iterated because items and groups are removed inside
        /// the loops.
        /// </summary>
        internal void ClearTextEditHistory()
        {
            try
            {
                foreach (UndoHistoryItemGroup itemGroup in UndoHistory.ToArray())
                {
                    foreach (UndoHistoryItem historyItem in itemGroup.HistoryItemList.ToArray())
                    {
                        if (historyItem.Action == ActionType.TextEdit)
                        {
                            itemGroup.HistoryItemList.Remove(historyItem);
                        }
                    }
                    if (itemGroup.HistoryItemList.Count == 0)
                    {
                        UndoHistory.Remove(itemGroup);
                    }
                }
                foreach (UndoHistoryItemGroup itemGroup in RedoHistory.ToArray())
                {
                    foreach (UndoHistoryItem historyItem in itemGroup.HistoryItemList.ToArray())
                    {
                        if (historyItem.Action == ActionType.TextEdit)
                        {
                            itemGroup.HistoryItemList.Remove(historyItem);
                        }
                    }
                    if (itemGroup.HistoryItemList.Count == 0)
                    {
                        RedoHistory.Remove(itemGroup);
                    }
                }
            }
            catch (Exception e)
            {
            }
            // Raised outside the try, so bindings refresh even when the removal stops part way
            // through.
            OnPropertyChanged("CanRedo");
            OnPropertyChanged("CanUndo");
        }

        /// <summary>
        /// Compact Stamp image size to resize Undo & Redo memory
        /// </summary>
        /// <param name="historyGroup"></param>
        private void ReduceStampImage(UndoHistoryItemGroup historyGroup)
        {
            // Each snapshot of a stamp annotation, previous or current, is reduced in place. The
            // objects stay the same, so anything else holding them sees the reduced data.
            if (historyGroup == null || historyGroup.HistoryItemList == null)
                return;
            else
            {
                foreach (var history in historyGroup.HistoryItemList)
                {
                    if (history.DataCurrent != null && history.DataCurrent is StampAnnotArgs)
                        ((StampAnnotArgs)history.DataCurrent).ReduceStampArgs();
                    if (history.DataPrev != null && history.DataPrev is StampAnnotArgs)
                        ((StampAnnotArgs)history.DataPrev).ReduceStampArgs();
                }
            }
        }
    }
}
