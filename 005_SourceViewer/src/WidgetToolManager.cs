using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using MiveVo.AnnotEvent;
using MiveVo.PdfViewer;

namespace MiveVo
{
    /// <summary>
    /// Form field create tool manager: drives WidgetCreate in FormEditTool mode, and moves/resizes pressed form fields
    /// </summary>
    class WidgetToolManager
    {
        private bool mouseLeftButtonDown;
        private bool pressedInWidget;
        private Point mouseDownPoint;
        private PagesViewer pageView;
        private PageElement clickPage;

        internal Tool currentAnnotTool;

        /// <summary>
        /// Current form field args (Widget*Args)
        /// </summary>
        internal AnnotHandlerEventArgs CurrentAnnotArgs { get; set; }

        internal WidgetToolManager(PagesViewer viewer)
        {
            pageView = viewer;
        }

        internal void OnViewerMouseLeave(object sender, MouseEventArgs e)
        {
        }

        internal void OnViewerMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (pageView.MouseMode != MouseModes.FormEditTool)
            {
                return;
            }
            mouseDownPoint = e.GetPosition(pageView);
            Point clickPagePoint;
            clickPage = pageView.ConvertPointToPage(mouseDownPoint, out clickPagePoint);
            if (clickPage == null)
            {
                return;
            }
            mouseLeftButtonDown = true;
            pressedInWidget = pageView.PressedInFormEditRect(mouseDownPoint);
            if (pressedInWidget)
            {
                pageView.InvokeAnnotActiveHandler(null, false);
                return;
            }
            if (CurrentAnnotArgs == null)
            {
                return;
            }
            CurrentAnnotArgs.AnnotIndex = -1;
            CurrentAnnotArgs.PageIndex = -1;
            currentAnnotTool = new WidgetCreate(CurrentAnnotArgs);
            currentAnnotTool.StartPoint = mouseDownPoint;
            currentAnnotTool.CurrentPoint = mouseDownPoint;
            currentAnnotTool.PageIndex = clickPage.PageIndex;
            currentAnnotTool.CropLeft = clickPage.CropLeft;
            currentAnnotTool.CropTop = clickPage.CropTop;
            currentAnnotTool.ZoomFactor = pageView.ZoomFactor;
            currentAnnotTool.PageBound = clickPage.RenderTask.PaintBorder;
            currentAnnotTool.Document = pageView.Document;
            pageView.EnableScroll(false);
            pageView.EnableZoom(false);
            pageView.AddVisual(currentAnnotTool);
            currentAnnotTool.Created();
        }

        internal void OnViewerMouseMove(object sender, MouseEventArgs e)
        {
            if (pageView.MouseMode != MouseModes.FormEditTool || !mouseLeftButtonDown)
            {
                return;
            }
            if (currentAnnotTool != null)
            {
                currentAnnotTool.CurrentPoint = e.GetPosition(pageView);
                currentAnnotTool.Draw();
            }
            else if (pressedInWidget)
            {
                pageView.MoveAnnotEditRect(false);
            }
        }

        internal void OnViewerMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (pageView.MouseMode != MouseModes.FormEditTool || !mouseLeftButtonDown)
            {
                return;
            }
            if (currentAnnotTool != null)
            {
                currentAnnotTool.CurrentPoint = e.GetPosition(pageView);
                ToolSave();
            }
            else if (pressedInWidget)
            {
                pageView.MoveAnnotEditRect(true);
            }
            mouseLeftButtonDown = false;
            pressedInWidget = false;
        }

        internal void SetToolParam(AnnotHandlerEventArgs annotArgs)
        {
            CurrentAnnotArgs = annotArgs;
        }

        internal void ReleaseTool(bool isContinueMode = false)
        {
            if (!isContinueMode)
            {
                CurrentAnnotArgs = null;
            }
            if (currentAnnotTool != null)
            {
                ToolSave();
            }
        }

        internal void ArrangeZoom(double currentZoom)
        {
            if (currentAnnotTool != null)
            {
                currentAnnotTool.ZoomFactor = currentZoom;
            }
        }

        /// <summary>
        /// Saves the drawn form field: undo, page annotations, events
        /// </summary>
        private void ToolSave()
        {
            Tool saveTool = currentAnnotTool;
            currentAnnotTool = null;
            bool isNeedSave = saveTool.ProcessSave();
            pageView.RemoveVisual(saveTool);
            if (isNeedSave)
            {
                pageView.UndoManager.CanSave = true;
                UndoHistoryItemGroup historyItem = new UndoHistoryItemGroup();
                List<AnnotEditEvent> listEvent = new List<AnnotEditEvent>();
                AnnotHandlerEventArgs args = saveTool.GetAnnotEventArgs() as AnnotHandlerEventArgs;
                if (args != null)
                {
                    UndoHistoryItem wp = new UndoHistoryItem();
                    wp.Action = ActionType.Add;
                    wp.DataPrev = null;
                    wp.DataCurrent = args;
                    historyItem.HistoryItemList.AddCheck(wp);
                    pageView.UndoManager.AddChange(historyItem);

                    AnnotEditEvent annotEvent = new AnnotEditEvent();
                    annotEvent.ChangedAttribs = args.GetAnnotAttrib();
                    annotEvent.EditAction = ActionType.Add;
                    annotEvent.EditAnnotArgs = args;
                    annotEvent.AnnotIndex = args.AnnotIndex;
                    listEvent.Add(annotEvent);
                }
                clickPage.BindAnnotsView(pageView.Document, pageView.ZoomFactor, clickPage.RenderTask);
                var targetClearVisualElement = pageView.renderViewer.BuildRenderAnnot(pageView, pageView.jobTaskList.Job, ref pageView.MultiSelectAnnotList, false);
                pageView.ClearRenderVisualElement(targetClearVisualElement);
                pageView.renderViewer.PaintRenderAnnot(pageView, pageView.jobTaskList.Job);
                pageView.InvokeAnnotEditHandler(listEvent);
                pageView.InvokeAnnotSyncChanged(new AnnotSyncEvent { EditEventList = listEvent, HistoryItemGroup = historyItem });
            }
            pageView.EnableScroll(true);
            pageView.EnableZoom(true);
        }
    }
}
