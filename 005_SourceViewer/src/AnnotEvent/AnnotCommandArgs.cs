/*
 * Runs copy, cut, paste or delete against the page viewer for a set of annotation arguments. Copy
 * and Cut store this object in the static lastCommandArgs slot, and Paste reads that slot, so
 * Paste does nothing until a Copy or Cut has run. Cut and Delete remove annotations one at a time
 * by page and annotation index. After each removal they shift the stored indexes of later
 * annotations on that page. Every change is recorded as one undo group and reported through the
 * edit and sync events.
 */
#region Using Directives
using System;
using System.Collections.Generic;

using System.Windows;
using GalleFen.PDFAnnotation.Form;

#endregion

namespace MiveVo.AnnotEvent
{
    /// <summary>
    /// Command arguments whose target is annotations; the CommandType chosen before DoCommand
    /// decides which branch runs.
    /// </summary>
    public class AnnotCommandArgs : CommandArgs
    {
        #region Properties

        /// <summary>
        /// The annotations the command acts on. Cut and Delete decrement the AnnotIndex of these
        /// entries in place, so the objects are changed during the command.
        /// </summary>
        public List<AnnotHandlerEventArgs> AnnotEventArgsList = null;

        /// <summary>
        /// Sign comand args
        /// </summary>
        public CPDFSignatureWidget Sign { get; internal set; }

        internal VisualElement hitElement;

        #endregion

        /// <summary>
        /// Keeps the caller's list reference rather than a copy, so index changes made by Cut or
        /// Delete are visible to the caller.
        /// </summary>
        public AnnotCommandArgs(List<AnnotHandlerEventArgs> args)
        {
            AnnotEventArgsList = args;
            CommandTarget = TargetType.Annot;
        }

        /// <summary>
        /// Starts with an empty list, so Cut, Delete and Paste from this object loop zero times
        /// until entries are added.
        /// </summary>
        public AnnotCommandArgs()
        {
            AnnotEventArgsList = new List<AnnotHandlerEventArgs>();
            CommandTarget = TargetType.Annot;
        }

        /// <summary>
        /// Returns false only when no page viewer is attached. Otherwise it returns true, even if
        /// nothing was removed or pasted.
        /// </summary>
        public override bool DoCommand()
        {
            if (pageViewer == null) return false;
            switch (CommandType)
            {
                case CommandType.Copy:
                    {
                        // Saves this object so a later Paste can recreate its AnnotEventArgsList.
                        PdfViewer.PagesViewer.lastCommandArgs = this;
                        // Null or empty copy text leaves the clipboard untouched. Clipboard
                        // exceptions are swallowed, and the command still returns true.
                        if (!string.IsNullOrEmpty(pageViewer.CopyText))
                        {
                            try
                            {
                                System.Windows.Clipboard.Clear();
                                System.Windows.Clipboard.SetText(pageViewer.CopyText);
                            }
                            catch (Exception) { }
                        }
                    }
                    break;
                case CommandType.Cut:
                    {
                        PdfViewer.PagesViewer.lastCommandArgs = this;
                        var editEventList = new List<AnnotEditEvent>();
                        // Captures each annotation's starting index before removals shift them, so
                        // the edit events report the original positions.
                        var annotIndxDict = new Dictionary<AnnotHandlerEventArgs, int>();
                        var group = new UndoHistoryItemGroup();
                        foreach (var item in AnnotEventArgsList)
                        {
                            annotIndxDict[item] = item.AnnotIndex;
                        }
                        foreach (var args in AnnotEventArgsList)
                        {
                            // Holds the index before the loop below can decrement the other
                            // entries.
                            var indx = args.AnnotIndex;
                            if (pageViewer.RemovePageAnnot(args.PageIndex, args.AnnotIndex, out var removedArgs))
                            {
                                foreach (var item in AnnotEventArgsList)
                                {
                                    // Example: annotations at indexes 2 and 5 on page 0. Removing
                                    // 2 moves the second one to index 4, and the next removal then
                                    // uses 4. Without this step it would target the wrong
                                    // annotation or one past the end.
                                    if (item.PageIndex == args.PageIndex && item.AnnotIndex > indx) item.AnnotIndex--;
                                }
                                AnnotEditEvent changeEvent = new AnnotEditEvent();
                                changeEvent.ChangedAttribs = args.GetAnnotAttrib();
                                changeEvent.EditAction = ActionType.Del;
                                changeEvent.EditAnnotArgs = args.Clone();
                                // Reports the index from before any shifting, which is 5 rather
                                // than 4 in the example above.
                                changeEvent.AnnotIndex = annotIndxDict[args];
                                editEventList.Add(changeEvent);
                                UndoHistoryItem historyItem = new UndoHistoryItem();
                                historyItem.Action = ActionType.Del;
                                historyItem.DataPrev = null;
                                // A null DataPrev with a clone in DataCurrent records a deletion,
                                // together with the data needed to recreate the annotation.
                                historyItem.DataCurrent = args.Clone();
                                group.HistoryItemList.AddCheck(historyItem);
                            }
                        }
                        // An undo step is added only when at least one removal succeeded.
                        if (group.HistoryItemList.Count > 0)
                        {
                            pageViewer.UndoManager.AddChange(group);
                        }
                        if (editEventList.Count > 0)
                        {
                            // Listeners receive the whole batch once, after all removals.
                            pageViewer.InvokeAnnotEditHandler(editEventList);
                            pageViewer.InvokeAnnotSyncChanged(new AnnotSyncEvent() { EditEventList = editEventList, HistoryItemGroup = group });
                        }
                    }
                    break;
                case CommandType.Paste:
                    {
                        if (PdfViewer.PagesViewer.lastCommandArgs != null)
                        {
                            var editEventList = new List<AnnotEditEvent>();
                            var group = new UndoHistoryItemGroup();
                            // Reads the right-click point and then resets it to (-1,-1), so the
                            // same point is not reused by the next paste.
                            var startPoint = pageViewer.rightPressPoint;
                            pageViewer.rightPressPoint = new Point(-1, -1);
                            // Loops over the stored list from the last Copy or Cut. After a Cut
                            // these entries describe annotations that were already removed, and
                            // they are created again here.
                            foreach (var item in PdfViewer.PagesViewer.lastCommandArgs.AnnotEventArgsList)
                            {
                                PageElement element = pageViewer.ConvertPointToPage(startPoint, out Point point);
                                // These 25-unit offsets apply when the point does not map to a
                                // page element.
                                int offsetX = 25, offsetY = 25;
                                int pageIndex = pageViewer.PageIndex;
                                if (element != null)
                                {
                                    // The offset moves the annotation's top-left corner to the
                                    // clicked page point. Example: point.X 300 at zoom 1.5 gives
                                    // 200. With ClientRect.Left at 120, the offset is 80. The int
                                    // cast truncates any fraction.
                                    offsetX = (int)(point.X / pageViewer.ZoomFactor - item.ClientRect.Left);
                                    offsetY = (int)(point.Y / pageViewer.ZoomFactor - item.ClientRect.Top);
                                    pageIndex = element.PageIndex;
                                }
                                else
                                {
                                    // Uses the viewer's current page. If the annotation rectangle
                                    // lies outside that page's visible area, its top-left corner
                                    // moves to the visible center before the default offset is
                                    // added.
                                    element = pageViewer.renderViewer.PageElementList[pageIndex];
                                    if (!element.VisibleRect.IntersectsWith(item.ClientRect))
                                    {
                                        item.ClientRect.X = element.VisibleRect.Left + element.VisibleRect.Width / 2;
                                        item.ClientRect.Y = element.VisibleRect.Top + element.VisibleRect.Height / 2;
                                    }
                                }
                                // The offset is added to the stored item itself, so repeated
                                // pastes of the same list build on the positions left by earlier
                                // pastes.
                                item.AddPasteOffset(offsetX, offsetY, pageViewer.renderViewer.PageElementList[pageIndex].PageSize);
                                // The flag is set only for the duration of CreatePageAnnot and is
                                // cleared afterwards, whether or not creation succeeded.
                                item.IsPasteParam = true;
                                if (pageViewer.CreatePageAnnot(pageIndex, item, out var retArgs))
                                {
                                    // The creation result may be a single argument object or a
                                    // list of them. Each is recorded the same way, as an Add undo
                                    // item with a null DataPrev and an Add edit event.
                                    if (retArgs is AnnotHandlerEventArgs temp)
                                    {
                                        var otherEventArgs = temp as AnnotHandlerEventArgs;
                                        var item1 = new UndoHistoryItem();
                                        item1.Action = ActionType.Add;
                                        item1.DataPrev = null;
                                        item1.DataCurrent = otherEventArgs;
                                        group.HistoryItemList.AddCheck(item1);
                                        AnnotEditEvent changeEvent = new AnnotEditEvent();
                                        changeEvent.ChangedAttribs = otherEventArgs.GetAnnotAttrib();
                                        changeEvent.EditAction = ActionType.Add;
                                        changeEvent.EditAnnotArgs = otherEventArgs;
                                        changeEvent.AnnotIndex = otherEventArgs.AnnotIndex;
                                        editEventList.Add(changeEvent);
                                    }
                                    if (retArgs is List<AnnotHandlerEventArgs> otherArgsList)
                                    {
                                        foreach (var otherEventArgs in otherArgsList)
                                        {
                                            var item1 = new UndoHistoryItem();
                                            item1.Action = ActionType.Add;
                                            item1.DataPrev = null;
                                            item1.DataCurrent = otherEventArgs;
                                            group.HistoryItemList.AddCheck(item1);
                                            AnnotEditEvent changeEvent = new AnnotEditEvent();
                                            changeEvent.ChangedAttribs = otherEventArgs.GetAnnotAttrib();
                                            changeEvent.EditAction = ActionType.Add;
                                            changeEvent.EditAnnotArgs = otherEventArgs;
                                            changeEvent.AnnotIndex = otherEventArgs.AnnotIndex;
                                            editEventList.Add(changeEvent);
                                        }
                                    }
                                }
                                item.IsPasteParam = false;
                            }
                            // As with removal, the undo group and the events are only emitted when
                            // something was created.
                            if (group.HistoryItemList.Count > 0)
                            {
                                pageViewer.UndoManager.AddChange(group);
                            }
                            if (editEventList.Count > 0)
                            {
                                pageViewer.InvokeAnnotEditHandler(editEventList);
                                pageViewer.InvokeAnnotSyncChanged(new AnnotSyncEvent() { EditEventList = editEventList, HistoryItemGroup = group });
                                // Clears the current selection and then selects only the last
                                // pasted annotation, using its page and annotation index.
                                pageViewer.ClearSelectAnnots(true);
                                var unSelectedEvent = editEventList[editEventList.Count - 1];
                                var selectIndxDict = new Dictionary<int, List<int>>();
                                selectIndxDict[unSelectedEvent.PageIndex] = new List<int>();
                                selectIndxDict[unSelectedEvent.PageIndex].Add(unSelectedEvent.AnnotIndex);
                                pageViewer.SelectAnnotation(selectIndxDict);
                            }
                        }
                    }
                    break;
                case CommandType.Delete:
                    {
                        // Delete follows the same steps as Cut but does not set lastCommandArgs,
                        // so a later Paste still uses whatever was last copied or cut.
                        var editEventList = new List<AnnotEditEvent>();
                        var annotIndxDict = new Dictionary<AnnotHandlerEventArgs, int>();
                        var group = new UndoHistoryItemGroup();
                        foreach (var item in AnnotEventArgsList)
                        {
                            annotIndxDict[item] = item.AnnotIndex;
                        }
                        foreach (var args in AnnotEventArgsList)
                        {
                            var indx = args.AnnotIndex;
                            if (pageViewer.RemovePageAnnot(args.PageIndex, args.AnnotIndex, out var removedArgs))
                            {
                                foreach (var item in AnnotEventArgsList)
                                {
                                    if (item.PageIndex == args.PageIndex && item.AnnotIndex > indx) item.AnnotIndex--;
                                }

                                AnnotEditEvent changeEvent = new AnnotEditEvent();
                                changeEvent.ChangedAttribs = args.GetAnnotAttrib();
                                changeEvent.EditAction = ActionType.Del;
                                changeEvent.EditAnnotArgs = args.Clone();
                                changeEvent.AnnotIndex = annotIndxDict[args];
                                editEventList.Add(changeEvent);

                                UndoHistoryItem historyItem = new UndoHistoryItem();
                                historyItem.Action = ActionType.Del;
                                historyItem.DataPrev = null;
                                historyItem.DataCurrent = args.Clone();
                                group.HistoryItemList.AddCheck(historyItem);
                            }
                        }
                        if (group.HistoryItemList.Count > 0)
                        {
                            pageViewer.UndoManager.AddChange(group);
                        }
                        if (editEventList.Count > 0)
                        {
                            pageViewer.InvokeAnnotEditHandler(editEventList);
                            pageViewer.InvokeAnnotSyncChanged(new AnnotSyncEvent() { EditEventList = editEventList, HistoryItemGroup = group });
                        }
                    }
                    break;
            }
            // Reached for every command type, including any type that has no case above.
            return true;
        }
    }

}
