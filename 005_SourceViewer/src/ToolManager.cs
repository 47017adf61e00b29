/*
 * Routes mouse input and tool commands from a PagesViewer to one of three sub-managers, chosen by
 * the viewer's current MouseMode: annotation creation, form-field editing or PDF text editing. The
 * constructor builds all three and hooks the viewer's mouse events. Each handler re-reads
 * MouseMode on every event and forwards to at most one manager. Below that, undo history items
 * record before and after annotation states or an edited page, and a list extension filters which
 * items may enter an undo group.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace MiveVo
{
    public class ToolManager
    {
        /// <summary>
        /// Yields the args of whichever manager owns the current mode; in PDFEdit or any other mode
        /// it returns null, because the text edit manager is never consulted here.
        /// </summary>
        public AnnotEvent.AnnotHandlerEventArgs CurrentAnnotArgs
        {
            get
            {
                if (pageView == null)
                    return null;
                if (pageView.MouseMode == PdfViewer.MouseModes.AnnotCreate && annotToolManager != null)
                    return annotToolManager.CurrentAnnotArgs;
                else if (pageView.MouseMode == PdfViewer.MouseModes.FormEditTool && widgetToolManager != null)
                    return widgetToolManager.CurrentAnnotArgs;
                return null;
            }
        }
        public bool EnableClickCreate { get; set; }
        public int ClickCreateWidth { get; set; }
        /// <summary>
        /// Same mode switch as CurrentAnnotArgs, but it returns the active manager's current tool;
        /// it is null outside AnnotCreate and FormEditTool.
        /// </summary>
        internal Tool CurrentAnnotTool
        {
            get
            {
                if (pageView == null)
                    return null;
                if (pageView.MouseMode == PdfViewer.MouseModes.AnnotCreate && annotToolManager != null)
                    return annotToolManager.currentAnnotTool;
                else if (pageView.MouseMode == PdfViewer.MouseModes.FormEditTool && widgetToolManager != null)
                    return widgetToolManager.currentAnnotTool;
                return null;
            }
        }
        /// <summary>
        /// The three managers and the viewer are assigned only in the constructor; the null checks
        /// throughout guard calls made before or without them.
        /// </summary>
        AnnotToolManager annotToolManager;
        WidgetToolManager widgetToolManager;
        TextEditManager textEditManager;
        PdfViewer.PagesViewer pageView;


        internal ToolManager(PdfViewer.PagesViewer viewer)
        {
            pageView = viewer;
            annotToolManager = new AnnotToolManager(viewer);
            widgetToolManager = new WidgetToolManager(viewer);
            // Unlike the other two managers, the text edit manager also receives this ToolManager,
            // so it can call back into it.
            textEditManager = new TextEditManager(viewer, this);

            // Once subscribed, the viewer's events keep this instance reachable through these
            // handlers for as long as the viewer raises them.
            viewer.MouseMove += Viewer_MouseMove;
            viewer.MouseLeftButtonDown += Viewer_MouseLeftButtonDown;
            viewer.MouseLeftButtonUp += Viewer_MouseLeftButtonUp;
            viewer.MouseLeave += Viewer_MouseLeave;
        }

        private void Viewer_MouseLeave(object sender, MouseEventArgs e)
        {
            if (pageView == null)
                return;

            // Modes other than the three listed, such as plain viewing, fall through and the event
            // is ignored.
            if (pageView.MouseMode == PdfViewer.MouseModes.AnnotCreate)
            {
                annotToolManager?.OnViewerMouseLeave(sender, e);
            }
            else if (pageView.MouseMode == PdfViewer.MouseModes.FormEditTool)
            {
                widgetToolManager?.OnViewerMouseLeave(sender, e);
            }
            else if (pageView.MouseMode == PdfViewer.MouseModes.PDFEdit)
            {
                textEditManager?.OnViewerMouseLeave(sender, e);
            }
        }

        /// <summary>
        /// The mode is read at the moment of each event, so if MouseMode changes between a button
        /// down and its button up, the two events reach different managers.
        /// </summary>
        void Viewer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (pageView == null)
                return;

            if (pageView.MouseMode == PdfViewer.MouseModes.AnnotCreate)
            {
                annotToolManager?.OnViewerMouseLeftButtonDown(sender, e);
            }
            else if (pageView.MouseMode == PdfViewer.MouseModes.FormEditTool)
            {
                widgetToolManager?.OnViewerMouseLeftButtonDown(sender, e);
            }
            else if (pageView.MouseMode == PdfViewer.MouseModes.PDFEdit)
            {
                textEditManager?.OnViewerMouseLeftButtonDown(sender, e);
            }
        }


        /// <summary>
        /// Move events are forwarded on every call with no throttling, so the target manager's move
        /// handler runs at the viewer's mouse event rate.
        /// </summary>
        void Viewer_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (pageView == null)
                return;

            if (pageView.MouseMode == PdfViewer.MouseModes.AnnotCreate)
            {
                annotToolManager?.OnViewerMouseMove(sender, e);
            }
            else if (pageView.MouseMode == PdfViewer.MouseModes.FormEditTool)
            {
                widgetToolManager?.OnViewerMouseMove(sender, e);
            }
            else if (pageView.MouseMode == PdfViewer.MouseModes.PDFEdit)
            {
                textEditManager?.OnViewerMouseMove(sender, e);
            }
        }

        void Viewer_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (pageView == null)
                return;

            if (pageView.MouseMode == PdfViewer.MouseModes.AnnotCreate)
            {
                annotToolManager?.OnViewerMouseLeftButtonUp(sender, e);
            }
            else if (pageView.MouseMode == PdfViewer.MouseModes.FormEditTool)
            {
                widgetToolManager?.OnViewerMouseLeftButtonUp(sender, e);
            }
            else if (pageView.MouseMode == PdfViewer.MouseModes.PDFEdit)
            {
                textEditManager?.OnViewerMouseLeftButtonUp(sender, e);
            }
        }

        internal void SetToolParam(AnnotEvent.AnnotHandlerEventArgs annotArgs)
        {
            if (pageView == null)
                return;
            // These are separate ifs rather than else-ifs, but MouseMode holds one value, so at
            // most one manager receives the args.
            if (pageView.MouseMode == PdfViewer.MouseModes.AnnotCreate)
            {
                annotToolManager?.SetToolParam(annotArgs);
            }
            if (pageView.MouseMode == PdfViewer.MouseModes.FormEditTool)
            {
                widgetToolManager?.SetToolParam(annotArgs);
            }
            if (pageView.MouseMode == PdfViewer.MouseModes.PDFEdit)
            {
                textEditManager?.SetToolParam(annotArgs);
            }
        }

        internal void SetPDFEditParam(PDFEditEvent editArgs)
        {
            // Editing parameters go only to the text edit manager, and only while the viewer is in
            // PDFEdit mode.
            if (pageView.MouseMode == PdfViewer.MouseModes.PDFEdit)
            {
                textEditManager?.SetPDFEditParam(editArgs);
            }
        }

        internal void ReleaseTool(bool isContinueMode = false)
        {
            if (pageView == null)
                return;
            // All three managers are released whatever the current mode, so a tool left active in
            // an inactive mode is cleared too; isContinueMode is passed to each unchanged.
            annotToolManager?.ReleaseTool(isContinueMode);
            widgetToolManager?.ReleaseTool(isContinueMode);
            textEditManager?.ReleaseTool(isContinueMode);
        }

        /// <summary>
        /// used for only click create of annot
        /// </summary>
        /// <param name="clickPoint"></param>
        internal void CreateTool(Point clickPoint, AnnotEvent.AnnotHandlerEventArgs annotArgs)
        {
            // Click creation at a single point is forwarded only in AnnotCreate mode; in any other
            // mode the click point and args are dropped.
            if (pageView == null)
                return;

            if (pageView.MouseMode == PdfViewer.MouseModes.AnnotCreate)
            {
                annotToolManager?.CreateTool(clickPoint, annotArgs);
            }
        }

        internal void ReleaseDrawTool(List<AnnotEvent.AnnotArgsType> toolList = null)
        {
            if (pageView == null)
                return;
            if (pageView.MouseMode == PdfViewer.MouseModes.AnnotCreate)
            {
                // A null toolList, which is the default, is passed through as is, and the
                // annotation manager decides what it means.
                annotToolManager?.ReleaseDrawTool(toolList);
            }
        }

        internal bool MouseUpClear { get; set; }

        internal void ArrangeZoom(double CurrentZoom)
        {
            if (pageView == null)
                return;

            // The new zoom reaches only the manager for the current mode; the others receive no
            // zoom update from this call.
            if (pageView.MouseMode == PdfViewer.MouseModes.FormEditTool)
            {
                widgetToolManager?.ArrangeZoom(CurrentZoom);
            }
            if (pageView.MouseMode == PdfViewer.MouseModes.PDFEdit)
            {
                textEditManager?.ArrangeZoom(CurrentZoom);
            }
            if (pageView.MouseMode == PdfViewer.MouseModes.AnnotCreate)
            {
                annotToolManager?.ArrangeZoom(CurrentZoom);
            }
        }
    }

    /// <summary>
    /// Holds one undoable step: the previous and current annotation args for annotation actions, or
    /// an edit page, page index and replace flag for text edits.
    /// </summary>
    internal class UndoHistoryItem
    {
        public AnnotEvent.AnnotHandlerEventArgs DataPrev { get; set; }
        public AnnotEvent.AnnotHandlerEventArgs DataCurrent { get; set; }
        public ActionType Action { get; set; }

        #region text edit
        public GalleFen.PDFPage.CPDFEditPage EditPage { get; set; }

        /// <summary>
        /// 当前undo对象所属页码（仅文本编辑）
        /// </summary>
        public int PageIndex { get; set; }

        public bool IsReplaceText { get; set; }
        #endregion

        /// <summary>
        /// Gives a copy whose args are produced by their own Clone, while EditPage is assigned as
        /// is rather than cloned.
        /// </summary>
        public UndoHistoryItem Clone()
        {
            var item = new UndoHistoryItem();

            item.Action = Action;
            item.EditPage = EditPage;
            item.PageIndex = PageIndex;
            item.IsReplaceText = IsReplaceText;
            // Null args stay null in the copy instead of being created empty.
            if (DataPrev != null)
            {
                item.DataPrev = DataPrev.Clone();
            }
            if (DataCurrent != null)
            {
                item.DataCurrent = DataCurrent.Clone();
            }

            return item;
        }
    }

    internal class UndoHistoryItemGroup
    {
        /// <summary>
        /// The single-item constructor goes through AddCheck, so an item that fails its checks
        /// leaves the group with an empty list rather than throwing.
        /// </summary>
        public UndoHistoryItemGroup(UndoHistoryItem addItem)
        {
            if (addItem != null)
                HistoryItemList.AddCheck(addItem);
        }
        public UndoHistoryItemGroup()
        {

        }
        /// <summary>
        /// Items added to this public list directly skip the AddCheck filtering.
        /// </summary>
        public List<UndoHistoryItem> HistoryItemList = new List<UndoHistoryItem>();
    }

    static class ListExt
    {
        /// <summary>
        /// Accepts a TextEdit item that has an EditPage, or any item that has DataCurrent. For
        /// example, a TextEdit item with a null EditPage but a non-null DataCurrent is still added
        /// by the second branch. An item with neither is dropped silently.
        /// </summary>
        public static void AddCheck(this List<UndoHistoryItem> addList, UndoHistoryItem addItem)
        {
            if (addItem != null && addItem.Action == ActionType.TextEdit && addItem.EditPage != null)
            {
                addList.Add(addItem);
            }
            else if (addItem != null && addItem.DataCurrent != null)
            {
                addList.Add(addItem);
            }
        }
        /// <summary>
        /// For annotation args, only null entries are filtered out; duplicates are added again.
        /// </summary>
        public static void AddCheck(this List<AnnotEvent.AnnotHandlerEventArgs> addList, AnnotEvent.AnnotHandlerEventArgs addItem)
        {
            if (addItem != null)
            {
                addList.Add(addItem);
            }
        }
    }
}
