/*
 * Routes left-button press, move and release on the page panel to per-mode handlers, depending on
 * whether the viewer is in viewing, panning, text selection, form editing or content editing mode.
 * A press first resets the shared press flags, captures the mouse and converts the point to a page
 * index and page point. It then hit-tests annotation, widget, link and edit visuals to update the
 * multi-selection lists and the text and image selection state. Moves use those flags to pan,
 * drag, hover or change the cursor. Release finishes drags, raises activation events and clears
 * every flag so the next press starts clean.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using MiveVo.AnnotEvent;

namespace MiveVo.PdfViewer
{
    internal partial class PagesViewer : Panel, IScrollInfo
    {
        /// <summary>
        /// Hit-tests the click for annotation visuals and reports what was hit through
        /// IsWidgetOrLink: 0 for nothing special, 1 for a form widget, 2 for a link, 3 for a movie,
        /// 4 for a sound. It returns true only when an ordinary annotation was pressed and
        /// selected, which callers treat as the start of an annotation drag.
        /// </summary>
        internal bool PressedInAnnotEditRect(Point clickPoint, out int IsWidgetOrLink, out VisualElement hitElement)
        {
            IsWidgetOrLink = 0;
            hitElement = null;

            /// Handle widget's fill event
            foreach (var item in AnnotControlList)
            {
                if (item.AnnotCore.Type == GalleFen.PDFAnnotation.C_ANNOTATION_TYPE.C_ANNOTATION_WIDGET)
                {
                    var widget = item as AnnotEvent.WidgetView;
                    if (widget.IsFormFill)
                    {
                        widget.RemoveClean();
                        widget.IsFormFill = false;
                        widget.OpenDraw();
                        widget.Draw();
                        widget.CloseDraw();
                    }
                }
            }

            var hit = VisualTreeHelper.HitTest(this, clickPoint);
            if (hit != null && hit.VisualHit is VisualElement)
            {
                var hitVE = (hit.VisualHit as VisualElement);
                hitElement = hitVE;
                if(hitVE is MovieAnnotView)
                {
                    ClearSelectAnnots();

                    // A movie press clears the selection and returns at once, skipping the widget,
                    // link and selection handling below.
                    IsWidgetOrLink = 3;
                    return false;
                }
                else if(hitVE is SoundAnnotView)
                {
                    ClearSelectAnnots();

                    // Unlike the movie case there is no return here, so a sound annotation goes on
                    // through the type checks and can still end up selected.
                    IsWidgetOrLink = 4;
                }

                if (hitVE.AnnotCore.Type == GalleFen.PDFAnnotation.C_ANNOTATION_TYPE.C_ANNOTATION_WIDGET)
                {
                    var widgetView = hitVE as AnnotEvent.WidgetView;
                    // A right-button press on a push button is not forwarded, but it is still
                    // reported as a widget hit below.
                    if (!(Mouse.RightButton == MouseButtonState.Pressed && widgetView.WidgeType == GalleFen.PDFAnnotation.Form.C_WIDGET_TYPE.WIDGET_PUSHBUTTON))
                    {
                        // The widget enters form-fill mode on every mode except FormEditTool,
                        // where it stays in layout editing.
                        widgetView.IsFormFill = MouseMode == MouseModes.FormEditTool ? false : true;
                        hitVE.HandleAnnotPress(clickPoint);
                    }

                    IsWidgetOrLink = 1;
                    return false;
                }

                if (hitVE.AnnotCore.Type == GalleFen.PDFAnnotation.C_ANNOTATION_TYPE.C_ANNOTATION_LINK)
                {
                    IsWidgetOrLink = 2;
                    return false;
                }

                // Resets any control point an earlier press left on the selected annotations
                // before the hit one is pressed and activated.
                foreach (var item in MultiSelectAnnotList.ToArray())
                {
                    item.ControlPointIndex = -1;
                }

                hitVE.StatueActive = ActiveStatue.Actived;
                hitVE.HandleAnnotPress(clickPoint);

                // Keeps the selection on one page: it is cleared when the selected annotations
                // span two or more pages, or all sit on a page other than the one hit. For
                // example, items on pages 2 and 3 give two distinct indexes and are cleared; items
                // on page 1 with a hit on page 4 are cleared too.
                var lstPageIndex = MultiSelectAnnotList.Select(x => x.PageIndex).Distinct().ToList();
                if (lstPageIndex.Count > 1 || (lstPageIndex.Count == 1 && lstPageIndex[0] != hitVE.PageIndex))
                {
                    ClearSelectAnnots();
                }
                // Types in ExcludeSelectTypes are still pressed and activated above, but they
                // never join the multi-selection and the existing selection is dropped.
                if (!SelectAnnotTool.ExcludeSelectTypes.Contains(hitVE.GetType()))
                {
                   
                    if (!MultiSelectAnnotList.Contains(hitVE))
                    {
                        // A plain click replaces the selection, while a Ctrl+click adds to it.
                        // When multi-select is off, the selection is cleared whatever keys are
                        // held, so at most one annotation stays selected.
                        if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                        {
                            ClearSelectAnnots();
                        }
                        if (!EnableMultiSelectAnnot)
                        {
                            ClearSelectAnnots();
                        }
                        MultiSelectAnnotList.Add(hitVE);
                        InvokeAnnotActiveHandler();
                    }
                    else
                    {
                        // A Ctrl+click on an annotation that is already selected toggles it off.
                        // The redraw below then paints it in the inactive state.
                        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                        {
                            hitVE.StatueActive = ActiveStatue.NoActive;
                            MultiSelectAnnotList.Remove(hitVE);
                            InvokeAnnotActiveHandler();
                        }
                    }
                }
                else
                {
                    ClearSelectAnnots();
                }

                // Draw calls are wrapped in OpenDraw and CloseDraw, the same pairing used for
                // every redraw in this file.
                hitVE.OpenDraw();
                hitVE.Draw();
                hitVE.CloseDraw();
                return true;
            }
            else if (hit != null && hit.VisualHit is LinkAnnotCreate)
            {
                // A DrawingVisual left over from link creation is removed when it is clicked, and
                // the press then falls through to the general selection clear.
                RemoveVisual(hit.VisualHit as DrawingVisual);
            }

            ClearSelectAnnots();
            return false;
        }

        /// <summary>
        /// Deactivates and redraws every selected annotation, working from a snapshot array rather
        /// than the live list. The active and sync events fire only when the list held something
        /// and triggerEvent is true, so clearing an empty selection raises nothing.
        /// </summary>
        public void ClearSelectAnnots(bool triggerEvent = true)
        {
            foreach (var item in MultiSelectAnnotList.ToArray())
            {
                item.StatueActive = ActiveStatue.NoActive;
                item.OpenDraw();
                item.Draw();
                item.CloseDraw();
            }

            if (MultiSelectAnnotList.Count > 0)
            {
                MultiSelectAnnotList.Clear();
                if (triggerEvent)
                {
                    InvokeAnnotActiveHandler();
                    InvokeAnnotSyncChanged(null);
                }
            }
        }

        /// <summary>
        /// In PDF edit mode, deletes every text edit area whose text is empty, except the one under
        /// the click, which may be the area the user is about to type into. It keeps the edit
        /// indexes of the remaining visuals aligned with the page and records one grouped undo
        /// step.
        /// </summary>
        internal void RemovePDFEditEmptyText(Point clickPoint)
        {
            TextEditVisual hitEditText = null;
            var hit = VisualTreeHelper.HitTest(this, clickPoint);
            if (hit != null && hit.VisualHit is TextEditVisual)
            {
                hitEditText = hit.VisualHit as TextEditVisual;
            }

            bool flag = false;
            UndoHistoryItemGroup unGroup = new UndoHistoryItemGroup();
            foreach (var item in TextEditControlList.ToArray())
            {
                // Visuals without raw data, an edit area or an edit page are skipped, because the
                // emptiness check and the removal both go through them.
                if (item != hitEditText && item.RawData != null && item.RawData.EditArea != null && item.RawData.EditPage != null)
                {
                    if (string.IsNullOrEmpty((item.RawData.EditArea as GalleFen.PDFPage.Edit.CPDFEditTextArea).GetAllChars()))
                    {
                        GalleFen.PDFPage.CPDFEditPage page = item.RawData.EditPage;
                        // The area is removed from the page by its index, and the caret visual and
                        // the text visual are then taken off the panel.
                        page.RemoveEditArea(item.EditIndex);
                        item.DrawTextCaret?.StopTimer();
                        RemoveVisual(item.DrawTextCaret);
                        RemoveVisual(item);
                        flag = true;

                        // An undo record is added only when the page reports it can undo. All
                        // removals from this pass share one group, so a single undo restores them
                        // together.
                        if (page.CanUndo())
                        {
                            UndoHistoryItem pdfEditItem = new UndoHistoryItem();
                            pdfEditItem.Action = ActionType.TextEdit;
                            pdfEditItem.EditPage = page;
                            pdfEditItem.PageIndex = item.PageIndex;
                            unGroup.HistoryItemList.Add(pdfEditItem);
                        }

                        // The page's edit areas after the removed one shift down by one, so the
                        // visuals on the same page whose index is at or above the removed index
                        // are decremented. For example, removing index 2 turns indexes 3 and 4
                        // into 2 and 3. Text and image visuals share this numbering per page.
                        foreach (TextEditVisual textEditVisual in TextEditControlList)
                        {
                            if (textEditVisual != item && textEditVisual.PageIndex == item.PageIndex && textEditVisual.EditIndex >= item.EditIndex)
                            {
                                textEditVisual.EditIndex--;
                            }
                        }
                        foreach (var imageEditVisual in ImageEditControlList)
                        {
                            if (imageEditVisual.PageIndex == item.PageIndex && imageEditVisual.EditIndex >= item.EditIndex)
                            {
                                imageEditVisual.EditIndex--;
                            }
                        }
                    }
                }
            }

            if (unGroup.HistoryItemList.Count > 0)
            {
                UndoManager?.AddChange(unGroup);
            }

            // The view rectangle is reset and a repaint requested only when at least one area was
            // actually removed.
            if (flag)
            {
                LastViewRect = Rect.Empty;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Form-editing counterpart of the annotation press. With isCheckPress it only reports
        /// whether a widget lies under the point, changing no selection. With isHandlePress false
        /// it updates the selection without forwarding the press to the widget.
        /// </summary>
        internal bool PressedInFormEditRect(Point clickPoint, bool isCheckPress = false, bool isHandlePress = true)
        {
            var hit = VisualTreeHelper.HitTest(this, clickPoint);
            if (hit != null && hit.VisualHit is VisualElement)
            {
                var hitVE = (hit.VisualHit as VisualElement);
                if (isCheckPress && hitVE.AnnotCore.Type == GalleFen.PDFAnnotation.C_ANNOTATION_TYPE.C_ANNOTATION_WIDGET)
                {
                    return true;
                }

                // A non-widget hit returns false and, unless this is only a check, clears the
                // selection, so annotations other than widgets can't be selected in this path.
                if (hitVE.AnnotCore.Type != GalleFen.PDFAnnotation.C_ANNOTATION_TYPE.C_ANNOTATION_WIDGET)
                {
                    if (!isCheckPress)
                    {
                        ClearSelectAnnots();
                    }
                    return false;
                }

                if (isHandlePress)
                {
                    hitVE.HandleAnnotPress(clickPoint);
                }

                // With multi-select off the whole selection, the hit widget included, is cleared
                // first. The Contains test below is then false, the widget is re-added, and the
                // Ctrl toggle-off branch can't run in that case.
                if (!EnableMultiSelectAnnot)
                {
                    ClearSelectAnnots();
                }

                hitVE.StatueActive = ActiveStatue.Actived;              
                // Same plain, Ctrl and toggle rules as the annotation press, but no active-handler
                // event is raised here.
                if (!MultiSelectAnnotList.Contains(hitVE))
                {
                    if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        ClearSelectAnnots();
                    }
                    if (!EnableMultiSelectAnnot)
                    {
                        ClearSelectAnnots();
                    }
                    MultiSelectAnnotList.Add(hitVE);
                }
                else
                {
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        hitVE.StatueActive = ActiveStatue.NoActive;
                        MultiSelectAnnotList.Remove(hitVE);
                    }
                }
                hitVE.OpenDraw();
                hitVE.Draw();
                hitVE.CloseDraw();
                return true;
            }

            // A press on empty space clears the selection unless the call is only a check.
            if (!isCheckPress)
            {
                ClearSelectAnnots();
            }
            return false;
        }

        /// <summary>
        /// Runs at the start of every left press on the panel.
        /// </summary>
        private void MouseDownPreProcess()
        {
            // A running scroll thread is stopped on any press and the pan cursor restored, so a
            // new press always takes over from automatic scrolling.
            if (ScrollThread != null)
            {
                ScrollThread.Abort();
                ScrollThread = null;
                InternalSetCursor(CursorTypes.PanTool);
            }
            // The link, widget and annotation press flags are reset here, then set again by the
            // mode handlers from their hit tests. mouseLBtnPressed stays true until the button-up
            // handler clears it.
            mouseLBtnPresssedInLink = false;
            mouseLBtnPressedInWidget = false;
            mouseLBtnPressedInAnnot = false;
            mouseLBtnPressed = true;
            if (!this.IsFocused)
            {
                // Focus is taken so that the keyboard state read by the selection logic and later
                // key input apply to this panel.
                Focus();
            }
        }

        /// <summary>
        /// Viewer-mode press: runs the pan-tool press, then the viewer-mode annotation hit test,
        /// turns its result code into the link and widget flags and chooses between double-click
        /// text selection, a grab cursor and image picking. lastPaintText is OR-ed with whether a
        /// repaint is needed.
        /// </summary>
        private void MouseDownProcessForViewerMode(Point pagePoint, int pageIndex, int clickCount, ref bool lastPaintText)
        {
            int IsWidgetOrLink = 0;
            ProcessMouseDownForPanTool(pagePoint, pageIndex);
            VisualElement hitElement = null;
            PressedInAnnotRectForViewerMode(mousePressPoint, out IsWidgetOrLink, out hitElement);

            if (IsWidgetOrLink == 2)
            {
                mouseLBtnPresssedInLink = true;
            }
            mouseLBtnPressedInWidget = IsWidgetOrLink == 1;

            // A press on a widget or link cancels any text press, so dragging from it won't start
            // a text selection.
            if (mouseLBtnPressedInWidget || mouseLBtnPresssedInLink)
            {
                mouseLBtnPressedInText = false;
            }

            if (!mouseLBtnPressedInAnnot)
            {
                // A double-click on text starts a selection whose start and end are the same page
                // point. That point is the panel-space page point divided by ZoomFactor and
                // multiplied by Helpers.InvertScaleFactor. For example, X = 300 at ZoomFactor 1.5
                // gives 200 times that factor.
                if (clickCount == 2 && mouseLBtnPressedInText)
                {
                    selectTextInfo.StartPage = pageIndex;
                    selectTextInfo.EndPage = pageIndex;

                    Point startPoint = new Point(pagePoint.X / ZoomFactor * Helpers.InvertScaleFactor, pagePoint.Y / ZoomFactor * Helpers.InvertScaleFactor);
                    selectTextInfo.StartPoint = startPoint;
                    selectTextInfo.EndPoint = startPoint;
                    renderViewer.SetTextSelectRange(selectTextInfo);
                    lastPaintText = true;
                }
                else if (IsWidgetOrLink == 0 && !mouseLBtnPresssedInLink)
                {
                    currentCursor = CursorTypes.PanTool2;
                    InternalSetCursor(currentCursor);
                }
            }

            // Image picking is tried only when no visual element was hit and the press is not on
            // text. Otherwise any picked image is cleared, and a repaint is requested if that
            // changed anything.
            if (hitElement == null && !mouseLBtnPressedInText)
            {
                lastPaintText |= ImagePickHelper.ProcessMouseDownForSelectImage(pagePoint, pageIndex);
            }
            else
            {
                lastPaintText |= ImagePickHelper.ClearImageItem();
            }
        }

        /// <summary>
        /// Pan-tool press: the same flow as the viewer mode, except that the hit test is the
        /// editing one. Its boolean result marks an annotation press and an annotation
        /// edit-rectangle press, which later lets move and release drag the annotation.
        /// </summary>
        private void MousePanToolProcess(Point pagePoint, int pageIndex, int clickCount, ref bool lastPaintText)
        {
            int IsWidgetOrLink = 0;
            ProcessMouseDownForPanTool(pagePoint, pageIndex);
            VisualElement hitElement = null;
            mouseLBtnPressedInAnnot = PressedInAnnotEditRect(mousePressPoint, out IsWidgetOrLink, out hitElement);
            mouseLBtnPressedOnAnnotEditRect = mouseLBtnPressedInAnnot;

            if (IsWidgetOrLink == 2)
            {
                mouseLBtnPresssedInLink = true;
            }
            mouseLBtnPressedInWidget = IsWidgetOrLink == 1;

            // Unlike the viewer mode, an annotation press also cancels the text press here.
            if (mouseLBtnPressedInAnnot || mouseLBtnPressedInWidget || mouseLBtnPresssedInLink)
            {
                mouseLBtnPressedInText = false;
            }

            if (!mouseLBtnPressedInAnnot)
            {
                if (clickCount == 2 && mouseLBtnPressedInText)
                {
                    selectTextInfo.StartPage = pageIndex;
                    selectTextInfo.EndPage = pageIndex;

                    Point startPoint = new Point(pagePoint.X / ZoomFactor * Helpers.InvertScaleFactor, pagePoint.Y / ZoomFactor * Helpers.InvertScaleFactor);
                    selectTextInfo.StartPoint = startPoint;
                    selectTextInfo.EndPoint = startPoint;
                    renderViewer.SetTextSelectRange(selectTextInfo);
                    lastPaintText = true;
                }
                else if (IsWidgetOrLink == 0 && !mouseLBtnPresssedInLink)
                {
                    currentCursor = CursorTypes.PanTool2;
                    InternalSetCursor(currentCursor);
                }
            }

            if (hitElement == null && !mouseLBtnPressedInText)
            {
                lastPaintText |= ImagePickHelper.ProcessMouseDownForSelectImage(pagePoint, pageIndex);
            }
            else
            {
                lastPaintText |= ImagePickHelper.ClearImageItem();
            }
        }

        /// <summary>
        /// Turns the input method off and unsuspends it if needed, then enables and suspends it
        /// again. Because the values are first changed, the final enabled and suspended state is
        /// set anew on each PDF edit press, even when it already held.
        /// </summary>
        private void RefreshInputMethod()
        {
            if (InputMethod.GetIsInputMethodEnabled(this))
            {
                InputMethod.SetIsInputMethodEnabled(this, false);
            }

            if (InputMethod.GetIsInputMethodSuspended(this))
            {
                InputMethod.SetIsInputMethodSuspended(this, false);
            }

            InputMethod.SetIsInputMethodEnabled(this, true);
            InputMethod.SetIsInputMethodSuspended(this, true);
        }

        /// <summary>
        /// Left press entry point. It does nothing when renderViewer is null, so no capture or
        /// state change happens before a document view exists.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (renderViewer != null)
            {
                // The mouse is captured so that moves and the release outside the panel still
                // reach these handlers. The capture is released at the end of the button-up
                // handler.
                e.MouseDevice.Capture(this);
                HitEditVisual = null;
                IsMouseMoved = false;
                IsHitOnMultiSelect = false;

                MouseDownPreProcess();

                PDFEditClearSelectedTexts();

                int pageIndex = -1;
                mousePressPoint = e.GetPosition(this);
                mouseCurrentPoint = mousePressPoint;
                bool lastPaintText = false;
                // If text was already selected, lastPaintText starts true, so the repaint at the
                // end erases the old highlight that the new TextSelectInfo below replaces.
                if (selectTextInfo != null && selectTextInfo.PageSelectTextRectList.Count > 0)
                {
                    lastPaintText = true;
                }

                if (MouseMode == MouseModes.PDFEdit)
                {
                    // Empty text areas are removed before this press is hit-tested, so a click
                    // elsewhere discards an abandoned empty text box.
                    RemovePDFEditEmptyText(mousePressPoint);
                }

                selectTextInfo = new TextSelectInfo();
                Point pagePoint = new Point(0, 0);
                // A negative page index means the point lies outside every page and sends the
                // press to the out-of-page branch.
                renderViewer.ConvertViewPointToPage(mousePressPoint, out pageIndex, out pagePoint);

                if (pageIndex >= 0)
                {
                    switch (MouseMode)
                    {
                        case MouseModes.Viewer:
                            MouseDownProcessForViewerMode(pagePoint, pageIndex, e.ClickCount, ref lastPaintText);
                            break;
                        case MouseModes.PanTool:
                            MousePanToolProcess(pagePoint, pageIndex, e.ClickCount, ref lastPaintText);
                            break;
                        case MouseModes.SelectTextTool:
                            ProcessMouseDownForSelectTextTool(pagePoint, pageIndex);
                            break;
                        case MouseModes.PDFEdit:
                            RefreshInputMethod();
                            /// Will add New Text not process press
                            if (TextCreateMode != 2)
                            {
                                PressedInPDFEditRect(mousePressPoint);
                                if (HitEditVisual != null && HitEditVisual.EditType == GalleFen.PDFPage.CPDFEditType.EditText)
                                {
                                    TextEditVisual hitHeader = HitEditVisual as TextEditVisual;
                                    // Inside a text edit block, a double-click calls
                                    // HandleTextSelectClick with true and a triple-click with
                                    // false.
                                    switch (e.ClickCount)
                                    {
                                        case 2:
                                            hitHeader.HandleTextSelectClick(mousePressPoint, true);
                                            break;
                                        case 3:
                                            hitHeader.HandleTextSelectClick(mousePressPoint, false);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                            break;
                        case MouseModes.FormEditTool:
                            {
                                // Form editing drops text selection entirely by setting
                                // selectTextInfo to null rather than leaving an empty selection.
                                selectTextInfo = null;
                            }
                            break;
                    }
                }
                else
                {
                    // Off the page, a press on a control point of the one selected item is handled
                    // by OutPageBoundHitProcess. Only when no control point was grabbed does it
                    // return true, and the pan cursor and selection clear follow.
                    if (OutPageBoundHitProcess(mousePressPoint))
                    {
                        if (MouseMode == MouseModes.PanTool)
                        {
                            currentCursor = CursorTypes.PanTool2;
                            InternalSetCursor(currentCursor);
                        }

                        ClearSelectAnnots();
                    }

                    // In the pan and viewer modes a press outside all pages also drops any picked
                    // image, with a repaint if one was cleared.
                    if (MouseMode == MouseModes.PanTool || MouseMode == MouseModes.Viewer)
                    {
                        if (ImagePickHelper.ClearImageItem())
                        {
                            lastPaintText = true;
                        }
                    }
                }

                if (lastPaintText)
                {
                    InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// Lets a press outside every page still grab a resize control point of the single selected
        /// annotation in PanTool mode, or of the single selected edit block in PDFEdit mode. It
        /// returns false when a control point was grabbed, and true otherwise and in all other
        /// modes.
        /// </summary>
        private bool OutPageBoundHitProcess(Point clickPoint)
        {
            var result = true;
            switch (MouseMode)
            {
                case MouseModes.PanTool:
                    {
                        if (MultiSelectAnnotList != null && MultiSelectAnnotList.Count == 1)
                        {
                            VisualElement ve = MultiSelectAnnotList[0];
                            // GetControlPointAtPos returns -1 when no handle lies under the point.
                            // Here mouseLBtnPressedInAnnot is also set, so the move and release
                            // handlers treat this as an annotation drag.
                            int controlPoint = ve.GetControlPointAtPos(clickPoint);
                            if (controlPoint != -1)
                            {
                                ve.HandleAnnotPress(clickPoint);
                                result = false;
                                mouseLBtnPressedInAnnot = true;
                            }
                        }
                    }
                    break;
                case MouseModes.PDFEdit:
                    {
                        if (MultiSelectEditList != null && MultiSelectEditList.Count == 1)
                        {
                            BaseEditVisual ve = MultiSelectEditList[0];
                            int controlPoint = ve.ControlPointHitTest(clickPoint);
                            if (controlPoint != -1)
                            {
                                ve.HandleBlockPress(clickPoint);
                                result = false;
                            }
                            else
                            {
                                // A PDF edit press off the page that misses the handles clears the
                                // edit selection.
                                ClearSelectPDFEdit();
                            }
                        }
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Left release entry point: finishes the per-mode action at the release point, then resets
        /// the shared flags and releases the capture.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (renderViewer != null)
            {
                mouseCurrentPoint = e.GetPosition(this);

                int pageIndex = -1;
                Point pagePoint = new Point(0, 0);
                renderViewer.ConvertViewPointToPage(mouseCurrentPoint, out pageIndex, out pagePoint);

                switch (MouseMode)
                {
                    case MouseModes.Viewer:
                        if (pageIndex >= 0)
                        {
                            // Viewer and pan modes pass the release to the pan-tool handler on a
                            // page. Off every page they just fall back to the open-hand cursor.
                            ProcessMouseUpForPanTool(pagePoint, pageIndex);
                        }
                        else
                        {
                            currentCursor = CursorTypes.PanTool;
                        }

                        InternalSetCursor(currentCursor);
                        break;
                    case MouseModes.PanTool:
                        if (pageIndex >= 0)
                        {
                            ProcessMouseUpForPanTool(pagePoint, pageIndex);
                        }
                        else
                        {
                            currentCursor = CursorTypes.PanTool;
                        }

                        if (mouseLBtnPressedInAnnot)
                        {
                            // An annotation dragged in pan mode is finished with
                            // MoveAnnotEditRect(true), while drags in progress in OnMouseMove call
                            // it with false.
                            MoveAnnotEditRect(true);
                        }

                        InternalSetCursor(currentCursor);
                        break;
                    case MouseModes.FormEditTool:
                        if (mouseLBtnPressedInWidget)
                        {
                            MoveAnnotEditRect();
                        }
                        break;
                    case MouseModes.PDFEdit:
                        if (TextCreateMode != 2)
                        {
                            /// When HitEditVisual is in controlpoint 0 and single click will enter block
                            bool hasSelectedEditingArea = false;
                            if (HitEditVisual != null && HitEditVisual.EditType == GalleFen.PDFPage.CPDFEditType.EditText)
                            {
                                TextEditVisual hitHeader = HitEditVisual as TextEditVisual;
                                // A release on control point 0 of a text block that lands on a
                                // page enters the block for editing. Any other release refreshes
                                // the block's text area info.
                                if (hitHeader.ControlPointIndex == 0 && pageIndex >= 0)
                                {
                                    hitHeader.EnterTextBlock(mouseCurrentPoint, false);
                                }
                                else
                                {
                                    hitHeader.GetTextAreaInfo();
                                }

                                hasSelectedEditingArea = true;
                                // Activation events are raised only when the hit text block is the
                                // one and only selected edit item. Any other selection state turns
                                // the flag off.
                                if (MultiSelectEditList != null)
                                {
                                    if (!MultiSelectEditList.Contains(HitEditVisual) || MultiSelectEditList.Count > 1)
                                    {
                                        hasSelectedEditingArea = false;
                                    }
                                }
                            }

                            // The pending edit move is saved and the cursor recomputed for the
                            // release point before the events below go out.
                            MovePDFEditSave();
                            currentCursor = PDFEditMultiSelectCursors(mouseCurrentPoint);
                            InternalSetCursor(currentCursor);

                            if (hasSelectedEditingArea)
                            {
                                var list = new List<PDFEditEvent>();
                                foreach (var item in MultiSelectEditList)
                                {
                                    var editEvent = item.GetPDFEditEvent();
                                    if (editEvent != null)
                                    {
                                        list.Add(editEvent);
                                    }
                                }

                                // One event goes to the single-item handler, and more than one to
                                // the multi-item handler. Items with no event are skipped.
                                if (list.Count == 1)
                                {
                                    InvokePDFEditActiveHandler(list[0]);
                                }
                                else if (list.Count > 1)
                                {
                                    InvokePDFEditMultiActiveHandler(list);
                                }
                            }
                        }
                        break;
                }
            }

            // The flags are reset even when renderViewer is null, so no press state outlives a
            // release. rightPressPoint goes back to (-1, -1).
            mouseLBtnPressed = false;
            mouseLBtnPresssedInLink = false;
            mouseLBtnPressedInAnnot = false;
            mouseLBtnPressedInWidget = false;
            mouseLBtnPressedInText = false;
            mouseLBtnPressedOnAnnotEditRect = false;
            rightPressPoint = new Point(-1, -1);

            e.MouseDevice.Capture(null);
        }

        /// <summary>
        /// Pointer move entry point. Each mode updates hover, drag or cursor state, and the cursor
        /// is applied once at the end, only if the mode changed it.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (renderViewer != null)
            {
                mouseCurrentPoint = e.GetPosition(this);

                CursorTypes lastCursor = currentCursor;
                int pageIndex = -1;
                Point pagePoint = new Point(0, 0);
                renderViewer.ConvertViewPointToPage(mouseCurrentPoint, out pageIndex, out pagePoint);

                if (!mouseLBtnPressed)
                {
                    // Hover highlighting is drawn only while no left button is held, so it doesn't
                    // interfere with drags.
                    DrawAnnotHover(mouseCurrentPoint);
                }

                switch (MouseMode)
                {
                    case MouseModes.Viewer:
                        if (pageIndex >= 0)
                        {
                            ProcessMouseMoveForViewerMode(pagePoint, pageIndex, mouseCurrentPoint);
                            if (ImagePickHelper.ProcessMouseMoveForSelectImage(pagePoint, pageIndex))
                            {
                                InvalidateVisual();
                            }
                        }
                        else
                        {
                            // Off the page in viewer mode, a drag that didn't start on text or an
                            // annotation pans the view, and a plain hover shows the open hand.
                            if (!mouseLBtnPressedInText && !mouseLBtnPressedInAnnot)
                            {
                                if (mouseLBtnPressed)
                                {
                                    currentCursor = CursorTypes.PanTool2;
                                    PanToolScrollPage();
                                }
                                else
                                {
                                    currentCursor = CursorTypes.PanTool;
                                }
                            }
                        }
                        break;
                    case MouseModes.PanTool:
                        if (pageIndex >= 0)
                        {
                            ProcessMouseMoveForPanTool(pagePoint, pageIndex, mouseCurrentPoint);

                            if (ImagePickHelper.ProcessMouseMoveForSelectImage(pagePoint, pageIndex))
                            {
                                InvalidateVisual();
                            }
                        }
                        else
                        {
                            if (!mouseLBtnPressedInText && !mouseLBtnPressedInAnnot)
                            {
                                if (mouseLBtnPressed)
                                {
                                    currentCursor = CursorTypes.PanTool2;
                                    PanToolScrollPage();
                                }
                                else
                                {
                                    currentCursor = CursorTypes.PanTool;

                                    // Off the page with one annotation selected, hovering a
                                    // control point shows a resize cursor. The index is shifted by
                                    // one because SetPDFEditCursor uses 1 to 8 for handles and 0
                                    // for the text beam, so control point 0 maps to 1 and the NWSE
                                    // cursor.
                                    if (MultiSelectAnnotList != null && MultiSelectAnnotList.Count == 1)
                                    {
                                        VisualElement ve = MultiSelectAnnotList[0];
                                        int controlPoint = ve.GetControlPointAtPos(mouseCurrentPoint);
                                        if (controlPoint != -1)
                                        {
                                            SetPDFEditCursor(controlPoint + 1);
                                        }
                                    }
                                }
                            }

                            // An annotation drag that leaves the page keeps moving its edit
                            // rectangle.
                            if (mouseLBtnPressedInAnnot && mouseLBtnPressed)
                            {
                                MoveAnnotEditRect(false);
                            }
                        }
                        break;
                    case MouseModes.SelectTextTool:
                        if (pageIndex >= 0)
                        {
                            ProcessMouseMoveForSelectTextTool(pagePoint, pageIndex);
                        }
                        else if (mouseLBtnPressedInText)
                        {
                            currentCursor = CursorTypes.VBeam;
                        }
                        else
                        {
                            currentCursor = CursorTypes.Arrow;
                        }
                        break;
                    case MouseModes.FormEditTool:
                        {
                            if (pageIndex >= 0)
                            {
                                ProcessMouseMoveForFormEditTool(pagePoint, pageIndex);
                            }
                            else if (mouseLBtnPressedInWidget)
                            {
                                currentCursor = CursorTypes.AnnotEdit;
                            }
                            else
                            {
                                currentCursor = CursorTypes.Arrow;
                            }
                        }
                        break;
                    case MouseModes.PDFEdit:
                        /// When Adding text will not perform this action
                        if (TextCreateMode != 2)
                        {
                            // During a PDF edit drag the edit rectangle follows the pointer.
                            // Without a button held, hover state and the multi-select cursor are
                            // updated instead.
                            if (mouseLBtnPressed)
                            {
                                MovePDFEditRect(mouseCurrentPoint);
                            }
                            else
                            {
                                HoverInPDFEditRect(mouseCurrentPoint);
                                currentCursor = PDFEditMultiSelectCursors(mouseCurrentPoint);
                            }
                        }

                        break;
                }

                // The cursor is pushed only when a handler above changed currentCursor, which
                // avoids resetting it on every move.
                if (currentCursor != lastCursor)
                {
                    InternalSetCursor(currentCursor);
                }
            }

            base.OnMouseMove(e);
        }

        /// <summary>
        /// Maps a control-point code to a resize cursor: handles 1 to 8 cycle through diagonal,
        /// horizontal, opposite diagonal and vertical, so 1 and 5, 2 and 6, 3 and 7, and 4 and 8
        /// share a cursor. Code 9 is the move-all cursor, 0 is the text beam, and any other value,
        /// such as -1, gives the arrow.
        /// </summary>
        private void SetPDFEditCursor(int controlPoint)
        {
            switch (controlPoint)
            {
                case 1:
                    currentCursor = CursorTypes.NWSE;
                    break;
                case 2:
                    currentCursor = CursorTypes.WE;
                    break;
                case 3:
                    currentCursor = CursorTypes.NESW;
                    break;
                case 4:
                    currentCursor = CursorTypes.NS;
                    break;
                case 5:
                    currentCursor = CursorTypes.NWSE;
                    break;
                case 6:
                    currentCursor = CursorTypes.WE;
                    break;
                case 7:
                    currentCursor = CursorTypes.NESW;
                    break;
                case 8:
                    currentCursor = CursorTypes.NS;
                    break;
                case 9:
                    currentCursor = CursorTypes.SizeAll;
                    break;
                case 0:
                    currentCursor = CursorTypes.HBeam;
                    break;
                default:
                    currentCursor = CursorTypes.Arrow;
                    break;
            }
        }
    }
}
