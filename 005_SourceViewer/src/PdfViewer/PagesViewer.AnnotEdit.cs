/*
 * Handles right-clicks and left-drag movement on the continuous page panel: it turns a right-press
 * into a context command for the current mouse mode, sets the cursor while hovering or dragging,
 * and moves selected annotations. A right-press is converted to a page index and zoomed page
 * point, tested against edit visuals, annotations, forms, links, text selection or images, and the
 * result is handed to a command handler that may return a popup menu. Dragging in viewer mode
 * either extends a text selection, moves the selected annotations or pans the view.
 * MoveAnnotEditRect is called repeatedly with completed false to preview a move, then once with
 * completed true to save it, record undo history, re-render the touched pages and raise a sync
 * event. Fields such as rightPressPoint, mousePressPoint, mouseCurrentPoint, selectTextInfo,
 * MultiSelectAnnotList and the mouse flags are shared by these steps.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using GalleFen.PDFAnnotation;
using GalleFen.PDFAnnotation.Form;
using GalleFen.PDFPage;
using MiveVo.AnnotEvent;

namespace MiveVo.PdfViewer
{
    /// <summary>
    /// This class supports a continuous flow scrolling of one or more pages through a ScrollViewer
    /// </summary>
    internal partial class PagesViewer : Panel, IScrollInfo
    {
        /// <summary>
        /// Page Mouse Right Click
        /// </summary>
        /// <param name="e">Mouse Event</param>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            // Stored in a field rather than passed along, because GetViewerModeCommandContext and
            // GetAnnotEditCommandContext hit-test against this point.
            rightPressPoint = e.GetPosition(this);

            // Without a render viewer the press cannot be mapped to a page, so the right-click
            // does nothing at all.
            if (renderViewer != null)
            {
                if (!IsFocused)
                {
                    // Taking focus here lets later keyboard input reach the panel after a
                    // right-click.
                    Focus();
                }

                // A right-press ends any left-button gesture, so every left-button flag is cleared
                // to keep a later mouse move from continuing a drag, link press or text selection.
                mouseLBtnPresssedInLink = false;
                mouseLBtnPressedInWidget = false;
                mouseLBtnPressedInAnnot = false;
                mouseLBtnPressed = false;
                // Any previous menu is dropped; a new one is shown only at the end, when the
                // handler marks the command handled and supplies a PopupMenu.
                ContextMenu = null;
                HitEditVisual = null;
                int clickPageIndex = -1;
                Point point, clickPagePoint = new Point();
                Rect viewport = new Rect((int)HorizontalOffset, (int)VerticalOffset, (int)ViewportWidth,
                    (int)ViewportHeight);
                // A negative page index means the press fell outside every page; the else branch
                // at the end handles that case.
                renderViewer.ConvertViewPointToPage(rightPressPoint, out clickPageIndex, out clickPagePoint);
                point = clickPagePoint;
                // Default context with no menu, so modes that raise nothing fall through to the
                // popup check without opening anything.
                CommandArgs commandContext = new CommandArgs();
                if (clickPageIndex >= 0)
                {
                    switch (MouseMode)
                    {
                        case MouseModes.PDFEdit:
                        {
                            // TextCreateMode 2 suppresses right-click handling in edit mode
                            // entirely.
                            if (TextCreateMode == 2)
                                break;
                            // The single selected edit visual is compared before and after the
                            // right-click process, so the active-edit event is raised only when
                            // the click changed the selection.
                            BaseEditVisual prevSelectedEditProperties = null;
                            if (MultiSelectEditList != null && MultiSelectEditList.Count == 1)
                                prevSelectedEditProperties = MultiSelectEditList[0];
                            // May change MultiSelectEditList; a null result means no edit command
                            // was produced and the default context is kept.
                            PDFEditCommand pdfEditCommandArgs = PDFEditRightClickProcess(rightPressPoint);
                            if (pdfEditCommandArgs != null)
                            {
                                TextEditCommandHandler?.Invoke(this, pdfEditCommandArgs);
                                commandContext = pdfEditCommandArgs;
                            }

                            BaseEditVisual currentSelectedEditProperties = null;
                            if (MultiSelectEditList != null && MultiSelectEditList.Count == 1)
                                currentSelectedEditProperties = MultiSelectEditList[0];

                            // Also breaks when both are null, e.g. when zero or several visuals
                            // are selected before and after.
                            if (prevSelectedEditProperties == currentSelectedEditProperties)
                                break;
                            if (currentSelectedEditProperties != null &&
                                currentSelectedEditProperties.EditType ==
                                GalleFen.PDFPage.CPDFEditType.EditText)
                            {
                                TextEditVisual textEditProperties = currentSelectedEditProperties as TextEditVisual;
                                // ControlPointIndex 0 enters the text block at the last tracked
                                // mouse position; any other index only refreshes the text area
                                // info.
                                if (textEditProperties.ControlPointIndex == 0 && clickPageIndex >= 0)
                                    textEditProperties.EnterTextBlock(mouseCurrentPoint, false);
                                else
                                    textEditProperties.GetTextAreaInfo();
                            }

                            if (currentSelectedEditProperties != null)
                                InvokePDFEditActiveHandler(currentSelectedEditProperties.GetPDFEditEvent());
                        }
                            break;
                        case MouseModes.AnnotCreate:
                        {
                            if (ToolManager.CurrentAnnotArgs == null)
                                break;
                            switch (ToolManager.CurrentAnnotArgs.EventType)
                            {
                                // Snapshot-with-edit right-clicks raise no command here.
                                case AnnotArgsType.SnapshotWithEditTool:
                                    break;
                                case AnnotArgsType.SnapshotTool:
                                    //Trigger snapshot function
                                    commandContext = new SnapshotCommandArgs();
                                    commandContext.CommandType = CommandType.Context;
                                    // The hit test tells the handler whether the press landed on
                                    // the snapshot tool visual itself or on the page around it.
                                    HitTestResult hitTestResult =
                                        VisualTreeHelper.HitTest(this, rightPressPoint);
                                    if (hitTestResult != null && hitTestResult.VisualHit is SnapshotTool)
                                        (commandContext as SnapshotCommandArgs).HitSnapshotTool = true;
                                    SnapshotCommandHandler?.Invoke(this, (SnapshotCommandArgs)commandContext);
                                    break;
                                default:
                                    // Builds the context from whatever annotation, form, link or
                                    // text lies under the press.
                                    commandContext = GetAnnotEditCommandContext(clickPageIndex, point);
                                    // With the link tool, right-clicking an existing link makes it
                                    // the only selection and redraws it as active before the menu
                                    // opens.
                                    if (MouseMode == MouseModes.AnnotCreate &&
                                        ToolManager.CurrentAnnotArgs != null &&
                                        ToolManager.CurrentAnnotArgs.EventType == AnnotArgsType.AnnotLink)
                                    {
                                        HitTestResult linkHitTestResult =
                                            VisualTreeHelper.HitTest(this, rightPressPoint);
                                        if (linkHitTestResult != null && linkHitTestResult.VisualHit is VisualElement)
                                        {
                                            VisualElement visualElement =
                                                linkHitTestResult.VisualHit as VisualElement;
                                            if (visualElement.AnnotCore.Type ==
                                                GalleFen.PDFAnnotation.C_ANNOTATION_TYPE.C_ANNOTATION_LINK)
                                            {
                                                ClearSelectAnnots(true);
                                                MultiSelectAnnotList.Add(visualElement);
                                                visualElement.StatueActive = ActiveStatue.Actived;
                                                visualElement.OpenDraw();
                                                visualElement.Draw();
                                                visualElement.CloseDraw();
                                                InvokeAnnotActiveHandler(null, false);
                                            }
                                        }
                                    }

                                    // Every right-press in create mode, except the snapshot cases,
                                    // raises exactly one context command.
                                    commandContext.CommandType = CommandType.Context;
                                    AnnotCommandHandler?.Invoke(this, (AnnotCommandArgs)commandContext);
                                    break;
                            }
                        }
                            break;
                        case MouseModes.SelectTextTool:
                        {
                            //Selected Text
                            if (selectTextInfo == null ||
                                !(selectTextInfo.PageSelectTextRectList.ContainsKey(clickPageIndex)))
                                break;
                            var bPressOnText = false;
                            // Selection rects are stored in PDF points (72 per inch) and scaled to
                            // zoomed device pixels to compare with the click point; e.g. a rect
                            // left of 72 pt at Dpi 96 and zoom 1.5 becomes 72 / 72 * 96 * 1.5 =
                            // 144 px.
                            foreach (Rect r in selectTextInfo.PageSelectTextRectList[clickPageIndex])
                            {
                                Rect rect = new Rect(r.Left / 72 * Helpers.Dpi * ZoomFactor,
                                    r.Top / 72 * Helpers.Dpi * ZoomFactor,
                                    r.Width / 72 * Helpers.Dpi * ZoomFactor,
                                    r.Height / 72 * Helpers.Dpi * ZoomFactor);
                                if (rect.Contains(point))
                                {
                                    bPressOnText = true;
                                    break;
                                }
                            }

                            // A right-click outside the selected text raises no command in this
                            // mode.
                            if (!bPressOnText)
                                break;
                            commandContext =
                                new AnnotCommandArgs(new List<AnnotHandlerEventArgs>());
                            (commandContext as AnnotCommandArgs).PressOnSelectedText = true;
                            commandContext.CommandType = CommandType.Context;
                            AnnotCommandHandler?.Invoke(this, (AnnotCommandArgs)commandContext);
                            break;
                        }
                        case MouseModes.Viewer:
                        {
                            // Viewer mode never selects annotations for editing; it only reports
                            // forms, links, media and selected text.
                            commandContext = GetViewerModeCommandContext(clickPageIndex, clickPagePoint);
                            AnnotCommandArgs annotCommandContext = commandContext as AnnotCommandArgs;
                            if (annotCommandContext != null)
                            {
                                if (!annotCommandContext.PressOnForm)
                                {
                                    bool bImageSelect = false;
                                    bool bMouseDownInImage = false;
                                    // Image picking is tried only when nothing more specific was
                                    // hit, so text and link menus take priority over image menus.
                                    if (!annotCommandContext.PressOnSelectedText &&
                                        !annotCommandContext.PressOnLink)
                                    {
                                        bImageSelect = ImagePickHelper.IsMouseOnImageItem(point,
                                            clickPageIndex, out bMouseDownInImage);
                                        // Redraws when the press landed inside an image,
                                        // presumably to show the picked image.
                                        if (bMouseDownInImage)
                                            InvalidateVisual();
                                    }

                                    if (bImageSelect)
                                    {
                                        commandContext = new AnnotCommandArgs();
                                        commandContext.CommandType = CommandType.Context;
                                        commandContext.CommandTarget = TargetType.ImageSelection;
                                        AnnotCommandHandler?.Invoke(this, (AnnotCommandArgs)commandContext);
                                    }
                                    else
                                    {
                                        commandContext.CommandType = CommandType.Context;
                                        AnnotCommandHandler?.Invoke(this, (AnnotCommandArgs)commandContext);
                                    }
                                }

                                // Forms that are not signature fields with raw data end here
                                // without raising any command.
                                if (!annotCommandContext.PressOnForm)
                                    break;
                                WidgetView widgetView = annotCommandContext.hitElement as WidgetView;

                                if (annotCommandContext.PressOnForm && widgetView != null)
                                {
                                    if (widgetView.RawData != null &&
                                        widgetView.WidgeType ==
                                        GalleFen.PDFAnnotation.Form.C_WIDGET_TYPE.WIDGET_SIGNATUREFIELDS)
                                    {
                                        // Filling Sign is what lets the handler offer signature
                                        // actions below.
                                        annotCommandContext.Sign =
                                            widgetView.AnnotCore as CPDFSignatureWidget;
                                    }
                                }

                                if (annotCommandContext.Sign != null)
                                {
                                    commandContext.CommandType = CommandType.Context;
                                    AnnotCommandHandler?.Invoke(this, (AnnotCommandArgs)commandContext);
                                }
                            }
                        }
                            break;
                        case MouseModes.PanTool:
                        {
                            // Pan mode uses the edit-aware context, so a press on an annotation
                            // selects it and clears text selection before the menu is built.
                            commandContext = GetAnnotEditCommandContext(clickPageIndex, clickPagePoint);
                            AnnotCommandArgs annotCommandContext = commandContext as AnnotCommandArgs;

                            if (annotCommandContext != null)
                            {
                                if (!annotCommandContext.PressOnForm)
                                {
                                    bool bImageSelect = false;
                                    bool bMouseDownInImage = false;
                                    // Unlike viewer mode, an annotation hit (hitElement set) also
                                    // rules out image picking.
                                    if (!annotCommandContext.PressOnSelectedText &&
                                        annotCommandContext.hitElement == null &&
                                        !annotCommandContext.PressOnLink)
                                    {
                                        bImageSelect = ImagePickHelper.IsMouseOnImageItem(point,
                                            clickPageIndex, out bMouseDownInImage);
                                        if (bMouseDownInImage)
                                            InvalidateVisual();
                                    }

                                    if (bImageSelect)
                                    {
                                        commandContext = new AnnotCommandArgs();
                                        commandContext.CommandType = CommandType.Context;
                                        commandContext.CommandTarget = TargetType.ImageSelection;
                                        AnnotCommandHandler?.Invoke(this, (AnnotCommandArgs)commandContext);
                                    }
                                    else
                                    {
                                        commandContext.CommandType = CommandType.Context;
                                        AnnotCommandHandler?.Invoke(this, (AnnotCommandArgs)commandContext);
                                    }
                                }

                                if (!annotCommandContext.PressOnForm)
                                    break;
                                WidgetView widgetView = annotCommandContext.hitElement as WidgetView;

                                if (annotCommandContext.PressOnForm && widgetView != null)
                                {
                                    if (widgetView.RawData != null &&
                                        widgetView.WidgeType ==
                                        GalleFen.PDFAnnotation.Form.C_WIDGET_TYPE.WIDGET_SIGNATUREFIELDS)
                                    {
                                        annotCommandContext.Sign =
                                            widgetView.AnnotCore as CPDFSignatureWidget;
                                    }
                                }

                                if (annotCommandContext.Sign != null)
                                {
                                    commandContext.CommandType = CommandType.Context;
                                    AnnotCommandHandler?.Invoke(this, (AnnotCommandArgs)commandContext);
                                }
                            }
                        }
                            break;
                        case MouseModes.FormEditTool:
                        {
                            // A press inside the form-edit selection box builds a widget command
                            // from the current selection instead of a fresh hit test.
                            if (PressedInFormEditRect(rightPressPoint, false, false))
                            {
                                WidgetViewCommandArgs formEditCommandContext = new WidgetViewCommandArgs();
                                formEditCommandContext.CommandType = CommandType.Context;
                                formEditCommandContext.CommandTarget = TargetType.WidgetView;
                                List<WidgetView> widgetViewList = new List<WidgetView>();
                                // Sign is overwritten for each widget, so it ends up as the last
                                // widget cast to a signature widget, or null if that one is not a
                                // signature.
                                foreach (VisualElement visualElement in MultiSelectAnnotList)
                                {
                                    if (visualElement is WidgetView)
                                    {
                                        widgetViewList.Add((WidgetView)visualElement);
                                        formEditCommandContext.Sign =
                                            visualElement.AnnotCore as CPDFSignatureWidget;
                                    }
                                }

                                // The attribute event is built from all collected widgets; an
                                // empty list is passed when no selected element is a widget.
                                formEditCommandContext.AnnotEvent =
                                    WidgetAttribEvent.GetWidgetAttribEvent(widgetViewList);
                                commandContext = formEditCommandContext;

                                AnnotCommandHandler?.Invoke(this, (AnnotCommandArgs)commandContext);
                            }
                            else
                            {
                                // Outside the selection box the press is treated like an ordinary
                                // annotation hit.
                                commandContext = GetAnnotEditCommandContext(clickPageIndex, clickPagePoint);
                                commandContext.CommandType = CommandType.Context;
                                AnnotCommandHandler?.Invoke(this, (AnnotCommandArgs)commandContext);
                                break;
                            }
                        }
                            break;
                    }
                }
                else
                {
                    // Off-page right-clicks raise a command only in pan and viewer modes; other
                    // modes ignore them.
                    if (MouseMode == MouseModes.PanTool || MouseMode == MouseModes.Viewer)
                    {
                        commandContext = GetAnnotEditCommandContext(clickPageIndex, clickPagePoint);
                        commandContext.CommandType = CommandType.Context;
                        AnnotCommandHandler?.Invoke(this, (AnnotCommandArgs)commandContext);
                    }
                }

                // The handler decides whether a menu opens by setting Handle and PopupMenu; a
                // context with either unset shows nothing.
                if (commandContext.Handle && commandContext.PopupMenu != null)
                {
                    ContextMenu = commandContext.PopupMenu;
                    ContextMenu.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// Builds an annotation context for viewer mode from a hit test at rightPressPoint; no
        /// annotation is selected or changed here. pagePoint is in zoomed page pixels, matching the
        /// scaled selection rects.
        /// </summary>
        CommandArgs GetViewerModeCommandContext(int clickPageIndex, Point pagePoint)
        {
            AnnotCommandArgs annotCommandContext =
                new AnnotCommandArgs(new List<AnnotHandlerEventArgs>());
            int hitRectType = 0;
            VisualElement visualElement = null;
            // hitRectType codes handled here: 1 form, 2 link, 3 media; any other value falls to
            // the selected-text check.
            PressedInAnnotRectForViewerMode(rightPressPoint, out hitRectType, out visualElement);
            switch (hitRectType)
            {
                case 1:
                    annotCommandContext.PressOnForm = true;
                    annotCommandContext.hitElement = visualElement;
                    break;
                // Link hits carry no hitElement, only the flag.
                case 2:
                    annotCommandContext.PressOnLink = true;
                    break;
                case 3:
                    annotCommandContext.PressOnMedia = true;
                    annotCommandContext.hitElement = visualElement;
                    break;
                default:
                    // No break in the loop, so the flag is set if any selection rect on the page
                    // contains the point; with no selection on that page it stays false.
                    if (selectTextInfo != null &&
                        selectTextInfo.PageSelectTextRectList.ContainsKey(clickPageIndex))
                        foreach (Rect r in selectTextInfo.PageSelectTextRectList[clickPageIndex])
                        {
                            Rect rect = new Rect(r.Left / 72 * Helpers.Dpi * ZoomFactor,
                                r.Top / 72 * Helpers.Dpi * ZoomFactor,
                                r.Width / 72 * Helpers.Dpi * ZoomFactor,
                                r.Height / 72 * Helpers.Dpi * ZoomFactor);
                            if (rect.Contains(pagePoint))
                                annotCommandContext.PressOnSelectedText = true;
                        }

                    break;
            }

            return annotCommandContext;
        }

        /// <summary>
        /// Builds the context for edit-capable modes: a press on an annotation edit rect reports
        /// the selected annotations, otherwise it reports forms, links, media or selected text like
        /// the viewer-mode version.
        /// </summary>
        CommandArgs GetAnnotEditCommandContext(int clickPageIndex, Point pagePoint)
        {
            AnnotCommandArgs annotCommandContext =
                new AnnotCommandArgs(new List<AnnotHandlerEventArgs>());
            int hitRectType = 0;
            VisualElement visualElement = null;
            // PressedInAnnotEditRect also sets hitRectType and visualElement when it returns
            // false, which the else branch relies on.
            if (PressedInAnnotEditRect(rightPressPoint, out hitRectType, out visualElement))
            {
                // Event args are collected before ClearAnnotEditBox runs, so the handler still
                // sees every annotation that was selected at the press.
                foreach (VisualElement annotVisual in MultiSelectAnnotList)
                {
                    annotCommandContext.AnnotEventArgsList.Add(annotVisual.GetAnnotEventArgs());
                }

                ClearAnnotEditBox(null, true);
                // Pressing an annotation discards any text selection so the two selections never
                // show together.
                if (selectTextInfo != null &&
                    selectTextInfo.PageSelectTextRectList.Count > 0)
                {
                    selectTextInfo = new TextSelectInfo();
                    InvalidateVisual();
                }

                // Type 4 marks a sound annotation; every other edit-rect hit counts as a plain
                // annotation.
                if (hitRectType == 4)
                    annotCommandContext.PressOnSound = true;
                else
                    annotCommandContext.PressOnAnnot = true;
                annotCommandContext.hitElement = visualElement;
            }
            else
            {
                switch (hitRectType)
                {
                    case 1:
                        annotCommandContext.PressOnForm = true;
                        annotCommandContext.hitElement = visualElement;
                        break;
                    case 2:
                        annotCommandContext.PressOnLink = true;
                        break;
                    case 3:
                        annotCommandContext.PressOnMedia = true;
                        annotCommandContext.hitElement = visualElement;
                        break;
                    default:
                        if (selectTextInfo != null &&
                            selectTextInfo.PageSelectTextRectList.ContainsKey(clickPageIndex))
                            foreach (Rect r in selectTextInfo.PageSelectTextRectList[clickPageIndex])
                            {
                                Rect rect = new Rect(r.Left / 72 * Helpers.Dpi * ZoomFactor,
                                    r.Top / 72 * Helpers.Dpi * ZoomFactor,
                                    r.Width / 72 * Helpers.Dpi * ZoomFactor,
                                    r.Height / 72 * Helpers.Dpi * ZoomFactor);
                                if (rect.Contains(pagePoint))
                                    annotCommandContext.PressOnSelectedText = true;
                            }

                        break;
                }
            }

            return annotCommandContext;
        }

        #region Cursor Process

        /// <summary>
        /// Scrolls opposite to the drag so the page follows the pointer; e.g. pressing at X 100 and
        /// moving to 85 gives xDistance -15 and raises the horizontal offset by 15.
        /// </summary>
        private void PanToolScrollPage()
        {
            int xDistance = (int)(mouseCurrentPoint.X - mousePressPoint.X);
            int yDistance = (int)(mouseCurrentPoint.Y - mousePressPoint.Y);
            // Moves of 10 pixels or less are ignored, so small jitter does not scroll; the axes
            // are checked separately.
            if (Math.Abs(xDistance) > 10)
            {
                SetHorizontalOffset(HorizontalOffset - xDistance);
                // The press point is reset only on the axis that scrolled, so small moves on the
                // other axis keep adding up until they pass the threshold.
                mousePressPoint.X = mouseCurrentPoint.X;
            }

            if (Math.Abs(yDistance) > 10)
            {
                SetVerticalOffset(VerticalOffset - yDistance);
                mousePressPoint.Y = mouseCurrentPoint.Y;
            }
        }

        /// <summary>
        /// Classifies a left-press in pan mode: a link press sets the link flag, otherwise a press
        /// on text starts a new selection.
        /// </summary>
        private void ProcessMouseDownForPanTool(Point pagePoint, int pageIndex)
        {
            // Converts zoomed device pixels back to PDF points; e.g. X 192 at zoom 2 and Dpi 96
            // gives 192 / 2 / 96 * 72 = 72 pt.
            pagePoint = new Point(pagePoint.X / ZoomFactor / Helpers.Dpi * 72,
                pagePoint.Y / ZoomFactor / Helpers.Dpi * 72);
            var annot = CPDFWrapper.GetAnnotAtPos(Document, pageIndex, pagePoint);
            if (annot != null &&
                annot.Type ==
                GalleFen.PDFAnnotation.C_ANNOTATION_TYPE.C_ANNOTATION_LINK)
            {
                // Links take priority, so text under a link does not start a selection.
                mouseLBtnPresssedInLink = true;
            }
            else if (CPDFWrapper.IsTextAtPos(Document, pageIndex, pagePoint))
            {
                mouseLBtnPressedInText = true;
                // Start and end are the same point; mouse moves later extend EndPage and EndPoint.
                selectTextInfo = new TextSelectInfo()
                {
                    StartPage = pageIndex,
                    EndPage = pageIndex,
                    StartPoint = pagePoint,
                    EndPoint = pagePoint
                };
            }
        }

        /// <summary>
        /// Sets the cursor for the position under the mouse in viewer mode and, with the left
        /// button held, carries on the current drag: annotation move, text selection or panning.
        /// </summary>
        private void ProcessMouseMoveForViewerMode(Point pagePoint, int pageIndex, Point viewPoint)
        {
            // Pan is the default cursor, left in place when nothing below changes it, unless a
            // press on an annotation edit rect already set one.
            if (!mouseLBtnPressedOnAnnotEditRect)
                currentCursor = CursorTypes.PanTool;
            if (!mouseLBtnPressedInAnnot)
            {
                // Conversion to PDF points is skipped while an annotation is being dragged; the
                // text-selection step below uses this converted point.
                pagePoint = new Point(pagePoint.X / ZoomFactor / Helpers.Dpi * 72,
                    pagePoint.Y / ZoomFactor / Helpers.Dpi * 72);
                HitTestResult hitTestResult = VisualTreeHelper.HitTest(this, viewPoint);
                // Visuals on the panel, other than the panel itself, take priority over asking the
                // document what lies at the point.
                if (hitTestResult != null
                    && hitTestResult.VisualHit != null
                    && hitTestResult.VisualHit != this)
                {
                    if (hitTestResult.VisualHit is LinkAnnotView)
                    {
                        currentCursor = CursorTypes.Hand;
                    }

                    if (hitTestResult.VisualHit is WidgetView)
                    {
                        var widget = ((WidgetView)hitTestResult.VisualHit).AnnotCore as CPDFWidget;
                        if (widget != null)
                        {
                            // Text fields get the text cursor; every other widget type gets the
                            // hand.
                            switch (widget.WidgeType)
                            {
                                case C_WIDGET_TYPE.WIDGET_PUSHBUTTON:
                                case C_WIDGET_TYPE.WIDGET_CHECKBOX:
                                case C_WIDGET_TYPE.WIDGET_RADIOBUTTON:
                                case C_WIDGET_TYPE.WIDGET_COMBOBOX:
                                case C_WIDGET_TYPE.WIDGET_LISTBOX:
                                case C_WIDGET_TYPE.WIDGET_SIGNATUREFIELDS:
                                    currentCursor = CursorTypes.Hand;
                                    break;
                                case C_WIDGET_TYPE.WIDGET_TEXTFIELD:
                                    currentCursor = CursorTypes.VBeam;
                                    break;
                                default:
                                    currentCursor = CursorTypes.Hand;
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    // When no child visual is hit, the document is queried directly for a link or
                    // text at the point.
                    var annot = CPDFWrapper.GetAnnotAtPos(Document, pageIndex, pagePoint);
                    if (annot != null && annot.Type ==
                        GalleFen.PDFAnnotation.C_ANNOTATION_TYPE.C_ANNOTATION_LINK)
                    {
                        currentCursor = CursorTypes.Hand;
                    }
                    else if (CPDFWrapper.IsTextAtPos(Document, pageIndex, pagePoint))
                    {
                        currentCursor = CursorTypes.VBeam;
                    }
                }
            }

            if (mouseLBtnPressed)
            {
                if (mouseLBtnPressedInAnnot)
                {
                    // Called without completed, so this only previews the move; the save happens
                    // on a later completed call.
                    MoveAnnotEditRect();
                    if (!mouseLBtnPressedOnAnnotEditRect)
                        currentCursor = CursorTypes.AnnotEdit;
                }

                if (mouseLBtnPressedInText)
                {
                    // Extends the selection to the current point; the sorted copy keeps the range
                    // valid when dragging back before the start.
                    selectTextInfo.EndPage = pageIndex;
                    selectTextInfo.EndPoint = pagePoint;
                    renderViewer.SetTextSelectRange(
                        SortTextSelectInfo(selectTextInfo), true);
                    currentCursor = CursorTypes.VBeam;
                    InvalidateVisual();
                }

                // Only when no annotation, link, widget or text set another cursor does a drag pan
                // the view, switching to the grabbing cursor.
                if (currentCursor == CursorTypes.PanTool)
                {
                    currentCursor = CursorTypes.PanTool2;
                    PanToolScrollPage();
                }
            }
        }

        #endregion

        #region Annotation

        #region Operation

        /// <summary>
        /// Moves the selected annotations by the drag since mousePressPoint. With completed false
        /// it redraws them in the moving state; with completed true it commits each change, groups
        /// undo items, re-renders touched pages and raises a sync event. An empty selection does
        /// nothing.
        /// </summary>
        internal void MoveAnnotEditRect(bool completed = false)
        {
            if (MultiSelectAnnotList.Count > 0)
            {
                // A non-null adjust control is moved alone by the raw mouse delta, without the
                // page-bound clamp used for a group move.
                VisualElement adjustAnnotVisual = GetAdjustControl();
                UndoHistoryItemGroup historyItemGroup = new UndoHistoryItemGroup();
                List<int> pageIndexes = new List<int>();
                if (adjustAnnotVisual != null)
                {
                    adjustAnnotVisual.HandleAnnotMove(
                        new Point(mouseCurrentPoint.X - mousePressPoint.X,
                            mouseCurrentPoint.Y - mousePressPoint.Y));
                    if (completed)
                    {
                        adjustAnnotVisual.StatueActive = ActiveStatue.Actived;
                        var historyItem = new UndoHistoryItem();
                        // The previous state is read before SaveChangeInternal commits the change,
                        // so the undo item holds before and after states.
                        AnnotHandlerEventArgs prevState = adjustAnnotVisual.GetAnnotEventArgs();
                        historyItem.DataPrev = prevState;
                        // An item is added to the undo group only when the save reports a change.
                        if (adjustAnnotVisual.SaveChangeInternal(ZoomFactor))
                        {
                            AnnotHandlerEventArgs currentState = adjustAnnotVisual.GetAnnotEventArgs();
                            historyItem.DataCurrent = currentState;
                            historyItem.Action = ActionType.Modify;
                            historyItemGroup.HistoryItemList.AddCheck(historyItem);
                        }
                    }
                    else
                    {
                        adjustAnnotVisual.StatueActive = ActiveStatue.ActiveMove;
                        adjustAnnotVisual.OpenDraw();
                        adjustAnnotVisual.Draw();
                        adjustAnnotVisual.CloseDraw();
                    }

                    // The page index is collected in both the preview and completed paths but used
                    // only on completion.
                    pageIndexes.Add(adjustAnnotVisual.PageIndex);
                }
                else
                {
                    // An empty bounding rect leaves every annotation where it is.
                    Rect rect = GetMoveMaxRect();
                    if (!rect.IsEmpty)
                    {
                        // The delta is clamped in DPI-related units so the group's padded bounds
                        // stay inside the page bound taken from the first selected element's
                        // PaintOffset, then converted back before moving.
                        Point movePoint = CalcMoveBound(rect,
                            Helpers.GetDpiRelatedPoint(new Point(mouseCurrentPoint.X - mousePressPoint.X,
                                mouseCurrentPoint.Y - mousePressPoint.Y)), MultiSelectAnnotList[0].PaintOffset);

                        movePoint = Helpers.GetDpiUnrelatedPoint(movePoint);
                        foreach (VisualElement visualElement in MultiSelectAnnotList.ToArray())
                        {
                            // Control point indexes are set before moving lines and rect
                            // annotations.
                            if (visualElement is LineAnnotVisual)
                                ((LineAnnotVisual)visualElement).ControlPointIndex = 3;
                            if (visualElement is AnnotVisualRect)
                                ((AnnotVisualRect)visualElement).ControlPointIndex = 9;
                            switch (visualElement.AnnotCore.Type)
                            {
                                // Links and text-markup annotations are skipped and never move
                                // with the group.
                                case GalleFen.PDFAnnotation.C_ANNOTATION_TYPE.C_ANNOTATION_LINK:
                                case GalleFen.PDFAnnotation.C_ANNOTATION_TYPE.C_ANNOTATION_HIGHLIGHT:
                                case GalleFen.PDFAnnotation.C_ANNOTATION_TYPE.C_ANNOTATION_UNDERLINE:
                                case GalleFen.PDFAnnotation.C_ANNOTATION_TYPE.C_ANNOTATION_SQUIGGLY:
                                case GalleFen.PDFAnnotation.C_ANNOTATION_TYPE.C_ANNOTATION_STRIKEOUT:
                                    break;
                                default:
                                    visualElement.HandleAnnotMove(movePoint);
                                    if (completed)
                                    {
                                        visualElement.StatueActive = ActiveStatue.Actived;
                                        var historyItem = new UndoHistoryItem();
                                        AnnotHandlerEventArgs prevState = visualElement.GetAnnotEventArgs();
                                        historyItem.DataPrev = prevState;
                                        if (visualElement.SaveChangeInternal(ZoomFactor))
                                        {
                                            AnnotHandlerEventArgs currentState = visualElement.GetAnnotEventArgs();
                                            historyItem.DataCurrent = currentState;
                                            historyItem.Action = ActionType.Modify;
                                            historyItemGroup.HistoryItemList.AddCheck(historyItem);
                                        }
                                    }
                                    else
                                    {
                                        visualElement.StatueActive = ActiveStatue.ActiveMove;
                                        visualElement.OpenDraw();
                                        visualElement.Draw();
                                        visualElement.CloseDraw();
                                    }

                                    // Each page is listed once even when several moved annotations
                                    // share it.
                                    if (!pageIndexes.Contains(visualElement.PageIndex))
                                        pageIndexes.Add(visualElement.PageIndex);
                                    break;
                            }
                        }
                    }
                }

                if (completed)
                {
                    // Each touched page rebinds its annotation views from the document and
                    // rebuilds render annotations, which may refresh MultiSelectAnnotList through
                    // the ref argument.
                    foreach (int pageIndex in pageIndexes)
                    {
                        PageElement pageElement = renderViewer.PageElementList[pageIndex];
                        pageElement.BindAnnotsView(Document, ZoomFactor,
                            pageElement.RenderTask);
                        renderViewer.BuildRenderAnnot(this, jobTaskList.Job,
                            ref MultiSelectAnnotList, false);
                    }
                    // Highlights are repainted as one pass over all controls, so the loop below
                    // skips them.
                    this.PaintHighlightAnnot();
                    foreach (VisualElement visualElement in MultiSelectAnnotList.ToArray())
                    {
                        if (visualElement is TextHightlightAnnot)
                            continue;
                        visualElement.OpenDraw();
                        visualElement.Draw();
                        visualElement.CloseDraw();
                    }

                    // An empty group, e.g. when no save reported a change, is not added to the
                    // undo stack.
                    if (historyItemGroup.HistoryItemList.Count > 0)
                        UndoManager.AddChange(historyItemGroup);

                    // The sync event is raised on every completed move, even when the history
                    // group is empty.
                    AnnotSyncEvent annotSyncEvent = new AnnotSyncEvent();
                    annotSyncEvent.AnnotEvent =
                        AnnotAttribEvent.GetAnnotAttribEvent(MultiSelectAnnotList);
                    annotSyncEvent.HistoryItemGroup = historyItemGroup;
                    InvokeAnnotSyncChanged(annotSyncEvent);
                }
            }
        }

        /// <summary>
        /// Repaints every text-highlight control on the panel after clearing the cached view image
        /// so the next render uses fresh content.
        /// </summary>
        internal void PaintHighlightAnnot()
        {
            LastViewImage = null;
            foreach (VisualElement visualElement in AnnotControlList)
            {
                if (visualElement is TextHightlightAnnot)
                {
                    visualElement.OpenDraw();
                    visualElement.Draw();
                    visualElement.CloseDraw();
                }
            }
        }

        /// <summary>
        /// Clamps a move offset so the padded selection bounds stay inside PageBound, and returns
        /// the allowed offset. E.g. maxRect left 10, right 60, padding 5 gives padded left 5, width
        /// 60; offset X -20 puts left at -15, which is clamped to PageBound.Left 0, so X -5 is
        /// returned.
        /// </summary>
        private Point CalcMoveBound(Rect maxRect, Point offsetPoint, Rect PageBound)
        {
            // Padding is added on every side so the edit handles drawn outside the annotation also
            // stay on the page.
            double left = maxRect.Left - VisualElement.OutBoundPadding;
            double right = maxRect.Right + VisualElement.OutBoundPadding;
            double top = maxRect.Top - VisualElement.OutBoundPadding;
            double bottom = maxRect.Bottom + VisualElement.OutBoundPadding;

            var left1 = left;
            var right1 = right;
            var top1 = top;
            var bottom1 = bottom;

            left1 = left + offsetPoint.X;
            right1 = right + offsetPoint.X;
            top1 = top + offsetPoint.Y;
            bottom1 = bottom + offsetPoint.Y;

            // Left and top are clamped first and right and bottom after, so when the padded rect
            // is larger than the page, the right and bottom edges win.
            if (left1 < PageBound.Left)
            {
                right1 = right - left + PageBound.Left;
                left1 = PageBound.Left;
            }

            if (top1 < PageBound.Top)
            {
                bottom1 = bottom - top + PageBound.Top;
                top1 = PageBound.Top;
            }

            if (right1 > PageBound.Right)
            {
                left1 = PageBound.Right - (right - left);
                right1 = PageBound.Right;
            }

            if (bottom1 > PageBound.Bottom)
            {
                top1 = PageBound.Bottom - (bottom - top);
                bottom1 = PageBound.Bottom;
            }

            // The result is the clamped shift of the top-left corner from where it started, not
            // the new position.
            offsetPoint = new Point(left1 - left, top1 - top);
            return offsetPoint;
        }

        /// <summary>
        /// Sets a resize cursor when the mouse is over a control point of the selection. Every
        /// branch returns, so only the first selected element is checked; an empty selection
        /// returns false without touching the press flag.
        /// </summary>
        private bool GetAnnotEditCursor()
        {
            foreach (VisualElement visualElement in MultiSelectAnnotList)
            {
                switch (visualElement.GetControlPointAtPos(mouseCurrentPoint))
                {
                    // Control points come in opposite pairs sharing a cursor: 0/4 diagonal NW-SE,
                    // 1/5 horizontal, 2/6 diagonal NE-SW, 3/7 vertical.
                    case 0:
                    case 4:
                        currentCursor = CursorTypes.NWSE;
                        return true;
                    case 1:
                    case 5:
                        currentCursor = CursorTypes.WE;
                        return true;
                    case 2:
                    case 6:
                        currentCursor = CursorTypes.NESW;
                        return true;
                    case 3:
                    case 7:
                        currentCursor = CursorTypes.NS;
                        return true;
                    default:
                        // Any other result means no control point is under the mouse, so the
                        // edit-rect press flag is cleared.
                        mouseLBtnPressedOnAnnotEditRect = false;
                        return false;
                }
            }

            return false;
        }

        #endregion

        #endregion
    }
}
