/*
 * Handles pointer input for the pan, text-select and form-edit tools, keeps the panel's child
 * visual lists, follows links and PDF actions, and runs page-by-page find and replace over
 * editable text. The mouse handlers convert view points into PDF points and hit-test visuals and
 * annotations to set currentCursor. They read the shared mouseLBtnPressed* flags to know what a
 * drag started on. Find state is shared by StartFindText, FindText, FindNext, FindPrevious and the
 * replace methods: findSelectionEditPage, editTextFindSelectionList, currentSelectionIndex,
 * tempPageIndex, canLoop and isReplaced. A page must be opened by FindText before FindNext or
 * FindPrevious can step, and ReplaceText needs a current match. A found match is shown by
 * scrolling with GoToPage and drawing rectangles on the matching TextEditVisual.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Diagnostics;
using MiveVo.AnnotView;
using MiveVo.AnnotEvent;
using GalleFen.PDFAnnotation;
using GalleFen.PDFAnnotation.Form;
using GalleFen.PDFDocument;
using GalleFen.PDFDocument.Action;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using GalleFen.PDFPage;
using GalleFen.PDFPage.Edit;
 
namespace MiveVo.PdfViewer
{
    internal partial class PagesViewer : Panel, IScrollInfo
    {
        #region Private Members

        #region IScrollInfo Member

        /// <summary>
        /// Pan tool mouse move: picks the cursor from what lies under the pointer, then, while the
        /// left button is held, drags an annotation, extends a text selection or pans the page.
        /// Assignments are not exclusive, so the last matching check decides the cursor.
        /// </summary>
        private void ProcessMouseMoveForPanTool(Point pagePoint, int pageIndex, Point viewPoint)
        {
            // The pan cursor is the starting value unless a handle of the edit rectangle was
            // grabbed, in which case the current cursor is kept.
            if(!mouseLBtnPressedOnAnnotEditRect)
                currentCursor = CursorTypes.PanTool;
            // Hover feedback is only worked out when no annotation is being dragged.
            if (!mouseLBtnPressedInAnnot)
            {
                // Converts view pixels to PDF points by dividing out the zoom, dividing by Dpi to
                // get inches, then multiplying by 72 points per inch. For example, 192 px at zoom
                // 2 and 96 dpi gives 192/2/96*72 = 72 pt. pagePoint is overwritten, so the
                // text-selection branch below receives the PDF value.
                pagePoint = new Point(pagePoint.X / ZoomFactor / Helpers.Dpi * 72, pagePoint.Y / ZoomFactor / Helpers.Dpi * 72);
                // Hit-tests the panel's child visuals at the view point. A hit on the panel itself
                // counts as no hit and falls through to the document query below.
                var visual = VisualTreeHelper.HitTest(this, viewPoint);
                if (visual != null && visual.VisualHit != null && visual.VisualHit != this)
                {
                    // A LinkAnnotView is also a VisualElement (GetPageAnnots<LinkAnnotView>
                    // requires it), so it first gets AnnotEdit here and is then overridden to
                    // Hand.
                    if (visual.VisualHit is VisualElement)
                    {
                        currentCursor = CursorTypes.AnnotEdit;
                    }
                    if (visual.VisualHit is LinkAnnotView)
                    {
                        currentCursor = CursorTypes.Hand;
                    }
                    if (visual.VisualHit is WidgetView)
                    {
                        var widget = (visual.VisualHit as WidgetView).AnnotCore as CPDFWidget;
                        if (widget != null)
                        {
                            // Text fields get the I-beam for typing. Every other widget type,
                            // including unknown ones through default, gets the hand.
                            switch (widget.WidgeType)
                            {
                                case C_WIDGET_TYPE.WIDGET_PUSHBUTTON:
                                    {
                                        currentCursor = CursorTypes.Hand;
                                    }
                                    break;
                                case C_WIDGET_TYPE.WIDGET_CHECKBOX:
                                    {
                                        currentCursor = CursorTypes.Hand;
                                    }
                                    break;
                                case C_WIDGET_TYPE.WIDGET_RADIOBUTTON:
                                    {
                                        currentCursor = CursorTypes.Hand;
                                    }
                                    break;
                                case C_WIDGET_TYPE.WIDGET_COMBOBOX:
                                    {
                                        currentCursor = CursorTypes.Hand;
                                    }
                                    break;
                                case C_WIDGET_TYPE.WIDGET_LISTBOX:
                                    {
                                        currentCursor = CursorTypes.Hand;
                                    }
                                    break;
                                case C_WIDGET_TYPE.WIDGET_TEXTFIELD:
                                    {
                                        currentCursor = CursorTypes.VBeam;
                                    }
                                    break;
                                case C_WIDGET_TYPE.WIDGET_SIGNATUREFIELDS:
                                    {
                                        currentCursor = CursorTypes.Hand;
                                    }
                                    break;
                                default:
                                    {
                                        currentCursor = CursorTypes.Hand;
                                    }
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    // With no visual under the pointer, the document is asked directly: a link
                    // shows the hand and plain text shows the I-beam. Anything else keeps the
                    // cursor chosen above.
                    var annot = CPDFWrapper.GetAnnotAtPos(Document, pageIndex, pagePoint);
                    if (annot != null && annot.Type == C_ANNOTATION_TYPE.C_ANNOTATION_LINK)
                    {
                        currentCursor = CursorTypes.Hand;
                    }
                    else
                    {
                        if (CPDFWrapper.IsTextAtPos(Document, pageIndex, pagePoint))
                        {
                            currentCursor = CursorTypes.VBeam;
                        }
                    }
                }

            }
            // Drag handling runs after hover, so it can override the hover cursor.
            if (this.mouseLBtnPressed)
            {
                if (mouseLBtnPressedInAnnot)
                {
                    // Moves the grabbed annotation's edit rectangle with the pointer. The cursor
                    // switches to AnnotEdit unless a resize handle is being dragged.
                    MoveAnnotEditRect(false);
                    if (!mouseLBtnPressedOnAnnotEditRect)
                    {
                        currentCursor = CursorTypes.AnnotEdit;
                    }
                }
                if (mouseLBtnPressedInText)
                {
                    // Only the end of the selection moves; the start stays where the press
                    // happened. InvalidateVisual repaints the new range.
                    selectTextInfo.EndPage = pageIndex;
                    selectTextInfo.EndPoint = pagePoint;

                    renderViewer.SetTextSelectRange(SortTextSelectInfo(selectTextInfo), true);
                    currentCursor = CursorTypes.VBeam;
                    InvalidateVisual();
                }
                // A held button over empty space (cursor still PanTool) becomes a pan: the
                // grabbing cursor is shown and PanToolScrollPage runs on each move.
                if(currentCursor == CursorTypes.PanTool)
                {
                    currentCursor = CursorTypes.PanTool2;
                    PanToolScrollPage();
                }
            }
            // With a multi-selection and no handle grabbed, GetAnnotEditCursor has the final say
            // on the cursor.
            if (MultiSelectAnnotList.Count > 0 && !mouseLBtnPressedOnAnnotEditRect)
            {
                GetAnnotEditCursor();
            }
        }

        /// <summary>
        /// Pan tool mouse up: completes a click on a link or widget, or leaves the annotation-edit
        /// cursor. The annotation is re-queried at the release point, so the click acts on what
        /// lies under the pointer now.
        /// </summary>
        private void ProcessMouseUpForPanTool(Point pagePoint, int pageIndex)
        {
            // The brace-less else below governs only the PanTool assignment. The pan cursor is
            // restored only when none of the three press flags is set; if a flag is set but
            // nothing lies under the pointer, the cursor is left as it was.
            if(mouseLBtnPressedInAnnot || mouseLBtnPresssedInLink || mouseLBtnPressedInWidget)
            {
                var pdfPoint = new Point(pagePoint.X / ZoomFactor / Helpers.Dpi * 72, pagePoint.Y / ZoomFactor / Helpers.Dpi * 72);
                var annot = CPDFWrapper.GetAnnotAtPos(Document, pageIndex, pdfPoint);
                if (annot != null)
                {
                    // A link fires only if the press also started on a link, so pressing elsewhere
                    // and releasing over a link does nothing.
                    if (annot.Type == C_ANNOTATION_TYPE.C_ANNOTATION_LINK && this.mouseLBtnPresssedInLink)
                    {
                        this.ProcessLinkClicked(annot as CPDFLinkAnnotation);
                        return;
                    }
                    else if (annot.Type == C_ANNOTATION_TYPE.C_ANNOTATION_WIDGET && this.mouseLBtnPressedInWidget)
                    {
                        // A read-only widget swallows the click without acting, and the method
                        // still returns.
                        if (!annot.GetIsReadOnly())
                            this.ProcessWidgetClicked(annot as CPDFWidget);
                        return;
                    }
                    else
                    {
                        currentCursor = CursorTypes.AnnotEdit;
                        return;
                    }

                }
            }
            else

            currentCursor = CursorTypes.PanTool;

        }

        /// <summary>
        /// Starts a text selection as a zero-length range on one page at the press point, in PDF
        /// points. Mouse moves then extend EndPage and EndPoint.
        /// </summary>
        internal void ProcessMouseDownForSelectTextTool(Point pagePoint, int pageIndex)
        {
            var pdfPoint = new Point(pagePoint.X / ZoomFactor / Helpers.Dpi * 72, pagePoint.Y / ZoomFactor / Helpers.Dpi * 72);
            selectTextInfo = new TextSelectInfo() { StartPage = pageIndex, EndPage = pageIndex, StartPoint = pdfPoint, EndPoint = pdfPoint };
        }
        /// <summary>
        /// Converts the view point to PDF points, returned through pdfPoint, and reports whether
        /// text lies there.
        /// </summary>
        internal bool IsPressOnText(Point pagePoint, int pageIndex, out Point pdfPoint)
        {
            pdfPoint = new Point(pagePoint.X / ZoomFactor / Helpers.Dpi * 72, pagePoint.Y / ZoomFactor / Helpers.Dpi * 72);
            var selectIsText = CPDFWrapper.IsTextAtPos(Document, pageIndex, pdfPoint);
            return selectIsText;            
        }

        /// <summary>
        /// Select-text tool mouse move. It returns whether the drag has touched text; once set, the
        /// flag keeps the I-beam even after the pointer leaves text mid-drag.
        /// </summary>
        internal bool ProcessMouseMoveForSelectTextTool(Point pagePoint, int pageIndex)
        {
            Point point = pagePoint;
            var selectIsText = IsPressOnText(pagePoint, pageIndex, out point);

            if(selectIsText && mouseLBtnPressed)
                mouseLBtnPressedInText = true;
            if (selectIsText || mouseLBtnPressedInText)
            {
                currentCursor = CursorTypes.VBeam;             

            }
           
            else
            {              

                currentCursor = CursorTypes.Arrow;

            }

            // Extends the selection on every move while the button is down, over text or not. The
            // link-press flag is dropped so that releasing after a drag is not handled as a link
            // click in ProcessMouseUpForPanTool.
            if (this.mouseLBtnPressed && this.selectTextInfo != null)
            {
                this.selectTextInfo.EndPage = pageIndex;
                this.selectTextInfo.EndPoint = point;
                mouseLBtnPresssedInLink = false;
                renderViewer.SetTextSelectRange(SortTextSelectInfo(selectTextInfo), true);
                InvalidateVisual();
            }

            return mouseLBtnPressedInText;
        }

        /// <summary>
        /// Form-edit tool mouse move: a grabbed widget is moved with the pointer; otherwise the
        /// cursor shows whether a widget lies under the pointer.
        /// </summary>
        private void ProcessMouseMoveForFormEditTool(Point pagePoint, int pageIndex)
        {
            if(mouseLBtnPressedInWidget)
            {
                MoveAnnotEditRect(false);
                if (!mouseLBtnPressedOnAnnotEditRect)
                {
                    currentCursor = CursorTypes.AnnotEdit;
                }
            }
            else
            {
                var pdfPoint = new Point(pagePoint.X / ZoomFactor / Helpers.Dpi * 72, pagePoint.Y / ZoomFactor / Helpers.Dpi * 72);
                var annot = CPDFWrapper.GetAnnotAtPos(Document, pageIndex, pdfPoint);
                if(annot != null && annot.Type == C_ANNOTATION_TYPE.C_ANNOTATION_WIDGET)
                {
                    currentCursor = CursorTypes.AnnotEdit;
                }
                else
                {
                    currentCursor = CursorTypes.Arrow;
                }
            }
            if(MultiSelectAnnotList.Count > 0 && !mouseLBtnPressedOnAnnotEditRect)
            {
                GetAnnotEditCursor();
            }
        }

        /// <summary>
        /// Stores the new scrollable extent and asks the ScrollOwner to re-read the IScrollInfo
        /// values, so the scrollbars match. Without an owner, only the size is kept.
        /// </summary>
        private void UpdateScrollInfo(Size extendSize)
        {
            this.extendSize = extendSize;
            if (ScrollOwner == null) return;

            ScrollOwner.InvalidateScrollInfo();
        }

        #endregion

        #region AnnotShape or TextEdit操作部分
        /// <summary>
        /// 标注响应页面鼠标状态处理事件。
        /// </summary>
        public event EventHandler<AnnotAttribEvent> AnnotActiveHandler;
        /// <summary>
        /// 标注编辑属性响应页面鼠标状态处理事件。
        /// </summary>
        public event EventHandler<List<AnnotEditEvent>> AnnotEditHandler;
        /// <summary>
        /// 响应标注相关按钮操作
        /// </summary>
        public event EventHandler<AnnotCommandArgs> AnnotCommandHandler;
        /// <summary>
        /// 响应文本编辑相关操作。
        /// </summary>
        public event EventHandler<PDFEditCommand> TextEditCommandHandler;
        /// <summary>
        /// 截图标注工具，生成截图图片预览窗口的相关操作命令。
        /// </summary>
        public event EventHandler<SnapshotCommandArgs> SnapshotCommandHandler;
        /// <summary>
        /// 对象编辑工具对象属性。
        /// </summary>
        public event EventHandler<PDFEditEvent> PDFEditActiveHandler;
        /// <summary>
        /// 内容编辑选择多个对象时，一个或者多个对象状态。
        /// </summary>
        public event EventHandler<List<PDFEditEvent>> PDFEditMultiActiveHandler;

        /// <summary>
        /// 操作控件有关添加，删除，移动等文字编辑属性操作。
        /// </summary>
        internal event EventHandler<AnnotSyncEvent> AnnotSyncChangedHandler;
        /// <summary>
        /// 鼠标滚轮缩放比例
        /// </summary>
        public event EventHandler<bool> MouseWheelZoomHandler;
        /// <summary>
        /// 单选框，多选框，弹出列表选项，查看签名等widget控件的交互响应。
        /// </summary>
        public event EventHandler<WidgetArgs> WidgetClickHandler;

        /// <summary>
        /// 添加控件。
        /// </summary>
        /// <param name="child"></param>
        public void AddVisual(DrawingVisual child)
        {
            // Adding the same visual twice is ignored. The visual goes into the ordered
            // visualControlList, becomes a visual and logical child of the panel, and is filed in
            // each type-specific list it matches; GetPageAnnots and the find code search those
            // lists.
            if(!this.visualControlList.Contains(child))
            {
                AddSortVisual(child);
                AddVisualChild(child);
                AddLogicalChild(child);
                if (child is VisualElement)
                {
                    AnnotControlList.Add(child as VisualElement);
                }
                if (child is TextEditVisual)
                {
                    TextEditControlList.Add(child as TextEditVisual);
                }
                if (child is ImageEditVisual)
                {
                    ImageEditControlList.Add(child as ImageEditVisual);
                }
            }
            
        }

        /// <summary>
        /// Appends the child and, only when the child is an annotation visual, reorders the
        /// VisualElement entries of visualControlList by page and then annotation index. Entries
        /// that are not VisualElements keep their slots.
        /// </summary>
        private void AddSortVisual(DrawingVisual child)
        {
            this.visualControlList.Add(child);
            //Sort for PageIndex
            if (child is VisualElement)
            {
                // Pairwise exchange: each VisualElement at i is compared with every later
                // VisualElement. They swap when the later one is on an earlier page, or on the
                // same page with an equal or lower AnnotIndex, and entries with PageIndex -1 never
                // swap. For example, [page 2 #0, page 1 #3] becomes [page 1 #3, page 2 #0]. first
                // is read once per i and is not re-read after a swap.
                for (int i = 0; i < this.visualControlList.Count - 1; i++)
                {
                    if (this.visualControlList[i] is VisualElement)
                    {
                        VisualElement first = this.visualControlList[i] as VisualElement;
                        for (int j = i + 1; j < this.visualControlList.Count; j++)
                        {
                            if(this.visualControlList[j] is VisualElement)
                            {
                                VisualElement second = this.visualControlList[j] as VisualElement;
                                if (second.PageIndex <= first.PageIndex
                                    && second.PageIndex != -1 && first.PageIndex != -1)
                                {
                                    if (second.PageIndex != first.PageIndex || second.AnnotIndex <= first.AnnotIndex)
                                    {
                                        this.visualControlList[i] = second;
                                        this.visualControlList[j] = first;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 移除控件。
        /// </summary>
        /// <param name="child"></param>
        public void RemoveVisual(DrawingVisual child)
        {
            // Only null is rejected. The visual is detached from the panel and removed from every
            // list it could be in; List.Remove on a list that lacks it just returns false.
            if(child != null)
            {
                RemoveVisualChild(child);
                RemoveLogicalChild(child);
                this.visualControlList.Remove(child);
                if (child is VisualElement)
                {
                    AnnotControlList.Remove(child as VisualElement);
                }
                if (child is TextEditVisual)
                {
                    TextEditControlList.Remove(child as TextEditVisual);
                }
                if (child is ImageEditVisual)
                {
                    ImageEditControlList.Remove(child as ImageEditVisual);
                }
            }                   
        }

        public void RemoveLinkVisual()
        {
            // Removes the link views of the rendered page range, both ends inclusive.
            // GetPageAnnots returns a new list, so removing from AnnotControlList inside the loop
            // does not disturb the enumeration.
            for (int i = renderViewer.RenderPageStart; i <= renderViewer.RenderPageEnd; i++)
            {
                List<LinkAnnotView> annots = GetPageAnnots<LinkAnnotView>(i);
                if (annots != null && annots.Count > 0)
                {
                    foreach (LinkAnnotView annot in annots)
                    {
                        RemoveVisual(annot);
                    }
                }
            }
            InvalidateVisual();
        }

        #endregion

        #endregion

        #region Public Members

        /// <summary>
        /// Filters AnnotControlList by page and runtime type. It returns a new list every time,
        /// empty when nothing matches.
        /// </summary>
        internal List<T> GetPageAnnots<T>(int pageIndex) where T:VisualElement
        {
            List<T> list = new List<T>();
            foreach (VisualElement visul in AnnotControlList)
            {
                if (visul.PageIndex == pageIndex && visul is T)
                    list.Add(visul as T);
            }
            return list;
        }


        /// <summary>
        /// Looks up an annotation by page and annotation index only; a negative index returns null
        /// at once. The hard cast throws InvalidCastException if the match is not a T, so callers
        /// must ask for the type stored at that index.
        /// </summary>
        internal T GetPageAnnotByIndex<T>(int pageIndex, int annotIndex) where T : VisualElement
        {
            if (pageIndex <= -1 || annotIndex <= -1)
                return default(T);
            foreach (VisualElement visul in AnnotControlList)
            {
                if (visul.PageIndex == pageIndex && visul.AnnotIndex == annotIndex)
                    return (T)visul;
            }
            return default(T);
        }

        /// <summary>
        /// Snaps a requested zoom factor to a neighbouring preset in zoomLevel, which holds percent
        /// values. It snaps up when zooming in relative to the current ZoomFactor and down
        /// otherwise.
        /// </summary>
        private double CheckZoomLevel(double zoom)
        {
            double zoomValue = 100;
            // Direction is decided before clamping, against the current factor. An unchanged zoom
            // counts as zooming out.
            bool isZoomIn = zoom > ZoomFactor;

            // Clamps to 0.01 through 8, which is 1% through 800% after the scaling below.
            zoom = zoom < 0.01 ? 0.01 : zoom;
            zoom = zoom > 8 ? 8 : zoom;

            zoom = zoom * 100;
            // Finds the bracket that holds the percent value. Zooming in uses (low, high] and
            // returns high; zooming out uses [low, high) and returns low. If neighbouring presets
            // were 100 and 150, a request of 1.2 gives 1.5 when zooming in and 1.0 when zooming
            // out. A value outside every bracket keeps the default 100, so the result is 1.0.
            for (int index = 0; index < zoomLevel.Length - 1; index++)
            {

                if (zoom > zoomLevel[index] && zoom <= zoomLevel[index + 1] && isZoomIn)
                {
                    zoomValue = zoomLevel[index + 1];
                    break;
                }
                else if (zoom >= zoomLevel[index] && zoom < zoomLevel[index + 1] && !isZoomIn)
                {
                    zoomValue = zoomLevel[index];
                    break;
                }
            }
            return zoomValue / 100;
        }



        /// <summary>
        /// Scrolls to a destination; a null destination does nothing. When the page index lies
        /// within the document, the destination's position is used; otherwise GoToPage gets the
        /// index with the point (0, 0).
        /// </summary>
        private void GoToDestination(CPDFDestination destination)
        {
            if (destination != null)
            {
                Point p = new Point(0, 0);

                if (Document != null && Document.PageCount > destination.PageIndex)
                {
                    Document.GetPageSize(destination.PageIndex);
                    p = new Point((double)destination.Position_X, (double)destination.Position_Y);
                }

                GoToPage(destination.PageIndex, p);
            }
        }

        /// <summary>
        /// A link's action, when present, wins and is handed to the parent view. Only a link
        /// without an action falls back to its destination.
        /// </summary>
        private void ProcessLinkClicked(CPDFLinkAnnotation linkAnnot)
        {
            CPDFAction action = linkAnnot.GetLinkAction();
            if (action != null)
            {
                ParentView?.InvokePDFActionHandler(action);
                return;
            }
            CPDFDestination pD = linkAnnot.GetDestination(Document);
            GoToDestination(pD);
        }

        /// <summary>
        /// Only push buttons act on click here, by passing their button action to the parent view.
        /// Other widget types do nothing in this method.
        /// </summary>
        private void ProcessWidgetClicked(CPDFWidget widget)
        {
            var widgetType = widget.WidgeType;
            if (widgetType == C_WIDGET_TYPE.WIDGET_PUSHBUTTON)
            {
                var pbWidget = widget as CPDFPushButtonWidget;
                CPDFAction action = pbWidget.GetButtonAction();
                ParentView?.InvokePDFActionHandler(action);
               
            }
        }

        /// <summary>
        /// Process the action.
        /// </summary>
        /// <param name="action">The action.</param>
        public void ProcessAction(CPDFAction action)
        {
            #region Judge if action is null.

            if (action == null)
            {
                return;
            }

            #endregion

            // GoTo and GoToR both resolve their destination against the open Document and jump
            // within it.
            C_ACTION_TYPE actType = action.ActionType;

            if (actType == C_ACTION_TYPE.ACTION_TYPE_GOTO)
            {
                CPDFDestination pD = (action as CPDFGoToAction).GetDestination(Document);
                GoToDestination(pD);
            }
            else if (actType == C_ACTION_TYPE.ACTION_TYPE_GOTOR)
            {
                CPDFDestination pD = (action as CPDFGoToRAction).GetDestination(Document);
                GoToDestination(pD);
            }
            else if (actType == C_ACTION_TYPE.ACTION_TYPE_URI)
            {
                // Only absolute http, https and mailto URIs are opened with Process.Start; other
                // schemes and unparsable strings are dropped, and surrounding whitespace is
                // trimmed first. Any exception from the launch is swallowed.
                string uri = (action as CPDFUriAction).GetUri();
                try
                {
                    Uri target;
                    if (!string.IsNullOrEmpty(uri)
                        && Uri.TryCreate(uri.Trim(), UriKind.Absolute, out target)
                        && (target.Scheme == Uri.UriSchemeHttp
                            || target.Scheme == Uri.UriSchemeHttps
                            || target.Scheme == Uri.UriSchemeMailto))
                        Process.Start(target.AbsoluteUri);
                }
                catch (Exception)
                { }
            }
            else if (actType == C_ACTION_TYPE.ACTION_TYPE_NAMED)
            {
                // Only four page-navigation names are handled, and any other name is ignored.
                // NextPage and PrevPage step from the renderer's CurrentIndex and do nothing at
                // the ends of the document.
                string name = (action as CPDFNamedAction).GetName();
                switch (name)
                {
                    case "FirstPage":
                        GoToPage(0);
                        break;
                    case "LastPage":
                        GoToPage(this.Document.PageCount - 1);
                        break;
                    case "NextPage":
                        {
                            int nextPageIndex = this.renderViewer.CurrentIndex + 1;
                            if (nextPageIndex < this.Document.PageCount)
                                GoToPage(nextPageIndex);
                        }
                        break;
                    case "PrevPage":
                        {
                            int prevPageIndex = this.renderViewer.CurrentIndex - 1;
                            if (prevPageIndex >= 0)
                                GoToPage(prevPageIndex);
                        }
                        break;
                }
            }
        }



        #endregion

        #region Protected Methods
        /// <summary>
        /// Maps the logical cursor type to a WPF cursor. Both beam types use the I-beam, and the
        /// pan and annotation-edit types use the panel's own cursors. Any unmapped type sets Cursor
        /// to null, so the inherited cursor shows.
        /// </summary>
        private void InternalSetCursor(CursorTypes cursor)
        {
            switch (cursor)
            {
                case CursorTypes.Hand:
                    Cursor = Cursors.Hand;
                    break;
                case CursorTypes.HBeam:
                    Cursor = Cursors.IBeam;
                    break;
                case CursorTypes.VBeam:
                    Cursor = Cursors.IBeam;
                    break;
                case CursorTypes.NESW:
                    Cursor = Cursors.SizeNESW;
                    break;
                case CursorTypes.NWSE:
                    Cursor = Cursors.SizeNWSE;
                    break;
                case CursorTypes.NS:
                    Cursor = Cursors.SizeNS;
                    break;
                case CursorTypes.WE:
                    Cursor = Cursors.SizeWE;
                    break;
                case CursorTypes.PanTool:
                    Cursor = PanToolCursor;
                    break;
                case CursorTypes.PanTool2:
                    Cursor = PanTool2Cursor;
                    break;
                case CursorTypes.AnnotEdit:
                    Cursor = AnnotEditCursor;
                    break;
                case CursorTypes.SizeAll:
                    Cursor = Cursors.SizeAll;
                    break;
                default:
                    Cursor = null;
                    break;
            }
        }

        /// <summary>
        /// Returns the first selected annotation with a control point grabbed, or null. -1 means no
        /// point for every type. LineAnnotVisual items also skip point 3 and AnnotVisualRect items
        /// skip point 9, while the three measure types accept any other point.
        /// </summary>
        private VisualElement GetAdjustControl()
        {
            VisualElement c = null;
            VisualElement[] list = MultiSelectAnnotList.ToArray();
            foreach (var item in list)
            {
                if (item is LineAnnotVisual && item.ControlPointIndex != -1 && item.ControlPointIndex != 3)
                {
                    c = item;
                    break;
                }
                if (item is AnnotVisualRect && item.ControlPointIndex != -1 && item.ControlPointIndex != 9)
                {
                    c = item;
                    break;
                }
                if(item is LineMeasureAnnot || item is PolyLineMeasureAnnot || item is PolygonMeasureAnnot)
                {
                    if (item.ControlPointIndex != -1)
                    {
                        c = item;
                        break;
                    }
                }

            }
            return c;
        }

        /// <summary>
        /// Returns the union of the selected annotations' PaintRects. It returns Rect.Empty for an
        /// empty selection, or when any selected item is a highlight, underline, squiggly or
        /// strikeout annotation, which marks the group as not movable.
        /// </summary>
        private Rect GetMoveMaxRect()
        {
            Rect rect = Rect.Empty;
            bool isCanMove = true;
            VisualElement[] list = MultiSelectAnnotList.ToArray();
            foreach (var item in list)
            {
                C_ANNOTATION_TYPE type = item.AnnotCore.Type;
                if (type == C_ANNOTATION_TYPE.C_ANNOTATION_HIGHLIGHT
                    || type == C_ANNOTATION_TYPE.C_ANNOTATION_UNDERLINE
                    || type == C_ANNOTATION_TYPE.C_ANNOTATION_SQUIGGLY
                    || type == C_ANNOTATION_TYPE.C_ANNOTATION_STRIKEOUT)
                {
                    isCanMove = false;
                }
                if (!isCanMove)
                {
                    rect = Rect.Empty;
                    break;
                }
                // Rect.Union with Rect.Empty yields the other rect, so the first item seeds the
                // union. For example, (0,0,10,10) and (20,5,10,10) give (0,0,30,15).
                rect.Union(item.PaintRect);
            }
            return rect;
        }

        #endregion

        #region  Find and replace function

        /// <summary>
        /// Removes the find highlight from the last highlighted text visual and deselects it. It
        /// then also clears the selection rectangles of the text visual under edit, if that visual
        /// is a text area.
        /// </summary>
        internal void ClearOldSelection()
        {
            if (previousEditVisual != null)
            {
                ClearSelectPDFEdit(true);
                previousEditVisual?.SelectTextRects.Clear();
                previousEditVisual = null;
                editTextFindSelection = null;
            }
            if (HitEditVisual != null 
                && HitEditVisual.EditType == CPDFEditType.EditText)
            {
                var tEdit = HitEditVisual as TextEditVisual;
                ClearSelectPDFEdit(true);
                tEdit.SelectTextRects.Clear();
            }
        }

        /// <summary>
        /// Initiate a search with the input keyword
        /// </summary>
        /// <param name="searchText"></param>
        /// <param name="options"></param>
        internal void StartFindText(string searchText, C_Search_Options options)
        {
            // A new keyword clears the old highlight; repeating the same keyword keeps it. canLoop
            // is reset so the coming search may wrap once, and an empty keyword stores the state
            // and stops without opening a page.
            if (this.searchText != searchText)
            {
                ClearOldSelection();
            }
            this.searchText = searchText;
            this.options = options;

            canLoop = true;
            if (string.IsNullOrEmpty(searchText))
            {
                return;
            }
            FindText();
        }

        /// <summary>
        /// Query
        /// </summary>
        internal void FindText([CallerMemberName] string caller = "")
        {
            // Opens the edit page of the current PageIndex for text and image editing and searches
            // it. This page becomes currentPageIndex for FindNext and FindPrevious, and it is
            // opened even when the keyword is empty.
            CPDFPage page = Document.PageAtIndex(PageIndex, true);
            findSelectionEditPage = page.GetEditPage();
            findSelectionEditPage.BeginEdit(CPDFEditType.EditText | CPDFEditType.EditImage);
            if (string.IsNullOrEmpty(searchText))
            {
                return;
            }
            findSelectionEditPage.FindText(searchText, options);
            editTextFindSelectionList = findSelectionEditPage.GetTextFindSelectionList();
            // Sets the index just outside the list so the caller's next step lands on a match.
            // FindPrevious decrements from Count to the last match, and any other caller
            // increments from -1 to the first. With 4 matches, FindPrevious next reads index 3 and
            // FindNext reads index 0.
            if (caller == nameof(FindPrevious))
                currentSelectionIndex = editTextFindSelectionList.Count;
            else
                currentSelectionIndex = -1;
            isReplaced = false;
        }

        /// <summary>
        /// Replaced a piece of text
        /// </summary>
        public bool ReplaceText(string text)
        {
            if (findSelectionEditPage != null)
            {
                // After a replacement the page was searched again, so the next match has moved
                // into the replaced one's index. FindNext with isReplaced set keeps that index and
                // shows that match instead of skipping past it.
                if (isReplaced)
                {
                    FindNext();
                }
                // An index of -1, as before the first FindNext, or any index past the list means
                // there is no current match to replace.
                if (currentSelectionIndex < 0 || currentSelectionIndex >= editTextFindSelectionList.Count)
                {
                    return false;
                }
                if (editTextFindSelectionList.Count < 1)
                {
                    return false;
                }
                CPDFEditTextFindSelection selection = editTextFindSelectionList[currentSelectionIndex];
                // On success, editVisual (set in HighlightSelection) has its frame repainted and
                // the edit is closed. The page is then searched again so the list reflects the new
                // text, and PageIndex follows the edited page.
                CPDFEditArea area = findSelectionEditPage.ReplaceText(selection, text);
                if (area != null)
                {
                    editVisual.PaintFrame(area);
                    findSelectionEditPage.EndEdit();
                    findSelectionEditPage.FindText(searchText, options);
                    editTextFindSelectionList = findSelectionEditPage.GetTextFindSelectionList();
                    this.PageIndex = findSelectionEditPage.GetPageIndex();
                    // Records an undo group holding this page edit, flagged as a text replacement.
                    // This happens only when the page reports something to undo.
                    if (findSelectionEditPage.CanUndo()) 
                    {
                        UndoHistoryItemGroup itemGroup = new UndoHistoryItemGroup();
                        UndoHistoryItem undoItem = new UndoHistoryItem
                        {
                            Action = ActionType.TextEdit,
                            EditPage = findSelectionEditPage,
                            PageIndex = currentPageIndex,
                            IsReplaceText = true,
                        };

                        if (undoItem != null)
                        {
                            itemGroup.HistoryItemList.Add(undoItem);
                            UndoManager.AddChange(itemGroup);
                        }
                    }
                    isReplaced = true;
                }


                // Highlights the replaced text. The method returns true for any valid match, even
                // when ReplaceText gave no area.
                HighlightSelection(editVisual, selection, true);
                isReplacing = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Replace all text
        /// </summary>
        public int ReplaceAllText(string text)
        {
            // Replaces every match on every page and returns how many replacements were attempted.
            // Undo items for all pages are collected into one group that is passed to UndoManager
            // at the end.
            UndoHistoryItemGroup undoGroup = new UndoHistoryItemGroup();
            int list = 0;
            for (int i = 0; i < Document.PageCount; i++)
            {
                CPDFEditPage page = Document.PageAtIndex(i, true).GetEditPage();
                if (page != null)
                {
                    page.BeginEdit(CPDFEditType.EditText | CPDFEditType.EditImage);
                    page.FindText(searchText, options);
                    List<CPDFEditTextFindSelection> selectionList = page.GetTextFindSelectionList();
                    // Walks the page's matches from last to first. Before each replacement it
                    // searches the page again, but it uses the entry from the list fetched before
                    // the loop. The view is refreshed and the edit closed after each replacement.
                    for (int j = selectionList.Count - 1; j >= 0; j--)
                    {
                        if (selectionList.Count != 0)
                        {
                            list += 1;
                            page.FindText(searchText, options);
                            CPDFEditTextArea area = page.ReplaceText(selectionList[j], text);
                            RefreshPagesView();
                            if (area != null)
                            {
                                if (page.CanUndo())
                                {
                                    var undoItem = new UndoHistoryItem
                                    {
                                        Action = ActionType.TextEdit,
                                        EditPage = page,
                                        PageIndex = currentPageIndex,
                                    };
                                    if (undoItem != null)
                                    {
                                        undoGroup.HistoryItemList.Add(undoItem);
                                    }
                                }
                            }
                            else
                            {
                                // A replacement that yields no area ends the whole call with the
                                // count so far. This return skips the search-state reset and the
                                // undo registration below.
                                return list;
                            }

                            page.EndEdit();
                        }
                    }
                }
            }
            // The search state is reset because the old match list no longer fits the edited
            // pages.
            ResetSearchPlaceStatus();
            UndoManager.AddChange(undoGroup);
            return list;
        }

        /// <summary>
        /// Find the next result
        /// </summary>
        /// <returns></returns>
        public bool FindNext()
        {
            // -1 means no page has been searched yet, so there is nothing to step through.
            if(currentPageIndex == -1)
            {
                ClearOldSelection();
                InvalidateVisual();
                return false;
            }
            // If the searched page has scrolled out of the rendered range, the search restarts on
            // the page now in PageIndex, with the index before that page's first match.
            if (currentPageIndex < renderViewer.RenderStartIndex || currentPageIndex > renderViewer.RenderEndIndex)
            {
                FindText();
            }
            int currentIndex;
            // Right after a replacement the next match already sits at the current index (see
            // ReplaceText), so no step is taken.
            if (isReplaced)
            {
                currentIndex = currentSelectionIndex;
                isReplaced = false;
            }
            else
            {
            
                currentIndex = currentSelectionIndex + 1;
            }
            
            // A null list compares as false here and is handled like an exhausted page.
            if (currentIndex < editTextFindSelectionList?.Count)
            {           
                currentSelectionIndex = currentIndex;
            }
            else
            {
                // Out of matches, the search moves to the next page. From the last page it wraps
                // once to page 0, and the second arrival at the last page steps past the end to
                // stop. With 3 pages and no further matches, starting on page 2: 2, then 0
                // (canLoop off), then 1, then 2, then 3. 3 is not below PageCount, so the method
                // returns false and re-arms canLoop.
                if (currentPageIndex != Document.PageCount - 1)
                {
                    tempPageIndex = currentPageIndex + 1;
                }
                else
                {                  
                    if (canLoop)
                    {
                        tempPageIndex = 0;
                        canLoop = false;
                    }
                    else
                    {
                        tempPageIndex += 1;
                    }
                }             
                if (tempPageIndex < Document.PageCount)
                {
                    PageIndex = tempPageIndex;
                    FindText();
                    currentSelectionIndex = -1;
                    // Each page without a match adds one recursion level, so the depth grows with
                    // the number of pages skipped.
                    return FindNext();
                }
                ClearOldSelection();
                InvalidateVisual();
                canLoop = true;
                return false;
            }
            // A match was found: it is stored, the view scrolls to it, and wrapping is re-armed
            // for the next pass.
            editTextFindSelection = editTextFindSelectionList[currentSelectionIndex];
            GoToFoundDestination(editTextFindSelection);
            InvalidateVisual();
            canLoop = true;
            return true;
        }

        /// <summary>
        /// Find the previous result
        /// </summary>
        /// <returns></returns>
        public bool FindPrevious()
        {
            // Mirrors FindNext going backwards. When the page is re-searched, FindText sets the
            // index to Count, so the decrement below lands on that page's last match.
            if (currentPageIndex < renderViewer.RenderStartIndex || currentPageIndex > renderViewer.RenderEndIndex)
            {
                FindText();
            }
            int currentIndex = currentSelectionIndex - 1;
            if (currentIndex >= 0)
            {
                currentSelectionIndex = currentIndex;
            }
            else
            {
                // On the first exhaustion, if the list is not empty, PageIndex is pinned to the
                // searched page and isOtherPage records that. The flag is cleared when a match is
                // found or when the search gives up.
                if (isOtherPage == false)
                {
                    if (editTextFindSelectionList?.Count != 0)
                    {
                        PageIndex = currentPageIndex;
                        isOtherPage = true;
                    }
                }
                // Moves backwards: from page 0 it wraps once to the last page, and the next
                // arrival at page 0 steps to -1 and stops. With 3 pages and no matches: 0, then 2,
                // then 1, then 0, then -1, which returns false.
                if (currentPageIndex != 0)
                {
                    tempPageIndex = currentPageIndex - 1;
                }
                else
                {
                    if (canLoop)
                    {
                        tempPageIndex = Document.PageCount - 1;
                        canLoop = false;
                    }
                    else
                    {
                        tempPageIndex += -1;
                    }
                }
                if (tempPageIndex >= 0)
                {
                    PageIndex = tempPageIndex;
                    FindText();
                    // Count puts the index one past the last match, so the recursive call's
                    // decrement selects that match.
                    currentSelectionIndex = editTextFindSelectionList.Count;
                    return FindPrevious();
                }
                isOtherPage = false;
                canLoop = true;
                ClearOldSelection();
                InvalidateVisual();
                return false;
            }
            editTextFindSelection = editTextFindSelectionList[currentSelectionIndex];
            GoToFoundDestination(editTextFindSelection);
            InvalidateVisual();
            isOtherPage = false;
            canLoop = true;
            return true;
        }

        /// <summary>
        /// The page of the open find edit page, or -1 before any search; FindNext handles -1 as no
        /// search yet.
        /// </summary>
        private int currentPageIndex => findSelectionEditPage?.GetPageIndex() ?? -1;

        /// <summary>
        /// Convert search results to LaytoutTextBlock which corresponds to the text object mark region
        /// </summary>
        /// <param name="showEditVisual"></param>
        /// <param name="selection"></param>
        private void HighlightSelection(TextEditVisual showEditVisual, CPDFEditTextFindSelection selection, bool isReplacing)
        {
            // Turns a match into selection rectangles on its text visual and makes that visual the
            // active edit. It then places the text caret inside the match and raises the
            // edit-active event.
            if (showEditVisual == null)
                return;
            // Switching visuals clears the old one's rectangles, so only one visual shows a match.
            // editVisual follows so that ReplaceText repaints this visual.
            if (previousEditVisual != showEditVisual)
            {
                previousEditVisual?.SelectTextRects.Clear();
                previousEditVisual = showEditVisual;
                editVisual = showEditVisual;
            }
            // Nothing is drawn unless the visual is the text area the match belongs to, checked by
            // page and area index.
            if (showEditVisual.PageIndex == selection.GetPageIndex() && 
                selection.GetTextAreaIndex() == showEditVisual.EditIndex)
            {
                showEditVisual.SelectTextRects.Clear();
                var textArea = selection.GetTextArea(isReplacing);
                textArea.GetLastSelectChars();
                // The line rectangles are multiplied by Helpers.ScaleFactor before being stored.
                // GetRawPoint below converts the center of the first one back for EnterTextBlock.
                foreach (var rect in textArea.SelectLineRects)
                {
                    showEditVisual.SelectTextRects.Add(new Rect(rect.X * Helpers.ScaleFactor,
                        rect.Y * Helpers.ScaleFactor,
                        rect.Width * Helpers.ScaleFactor,
                        rect.Height * Helpers.ScaleFactor));
                }
                if (showEditVisual.SelectTextRects != null && showEditVisual.SelectTextRects.Count > 0)
                {
                    // Other edit selections are cleared first; then this visual is added to
                    // MultiSelectEditList, activated, and its caret is entered at the match's
                    // center.
                    ClearSelectPDFEdit(true);
                    MultiSelectEditList.Add(showEditVisual as BaseEditVisual);
                    showEditVisual.StatueActive = ActiveStatue.Actived;
                    showEditVisual.ControlPointIndex = 0;
                    Rect theRect = showEditVisual.SelectTextRects[0];
                    Point pt = Helpers.GetRawPoint(new Point(theRect.Left + theRect.Width / 2, theRect.Top + theRect.Height / 2));
                    showEditVisual.EnterTextBlock(pt, true);
                }

                // Redraws the visual so the new rectangles show. The event fires only when
                // something is selected.
                showEditVisual.OpenDraw();
                showEditVisual.Draw();
                showEditVisual.CloseDraw();
                if (showEditVisual.SelectTextRects != null && showEditVisual.SelectTextRects.Count > 0)
                {
                    InvokePDFEditActiveHandler(showEditVisual.GetPDFEditEvent());
                }

            }
        }

        /// <summary>
        /// Jump to search object
        /// </summary>
        /// <param name="editTextFindSelection"></param>
        private void GoToFoundDestination(CPDFEditTextFindSelection editTextFindSelection)
        {
            // The first match rectangle gives the scroll target, so RectList must hold at least
            // one rectangle.
            float left = editTextFindSelection.RectList[0].left,
                top = editTextFindSelection.RectList[0].top;

            TextEditVisual showEditVisual = null;
           
            if (TextEditControlList != null && TextEditControlList.Count > 0)
            {
                // Finds the loaded text visual for the match's page and text area. The result is
                // null when that page has no such visual.
                showEditVisual = TextEditControlList.Where(x => x.EditIndex == editTextFindSelection.GetTextAreaIndex()
                    && x.PageIndex == editTextFindSelection.GetPageIndex()).FirstOrDefault();
            }
            // Offsets are truncated before and after the jump, and highlighting happens here only
            // when GoToPage left them unchanged. A jump that scrolls therefore draws no highlight
            // in this call. Truncation ignores fractional changes: 120.4 and 120.9 both read as
            // 120.
            var horOffset = (int)HorizontalOffset;
            var verOffset = (long)VerticalOffset;
            GoToPage(editTextFindSelection.GetPageIndex(), new Point(left, top));
            if (horOffset == (int)HorizontalOffset && verOffset == (long)VerticalOffset && showEditVisual != null)
            {
                HighlightSelection(showEditVisual,editTextFindSelection, false);
            }
        }
        /// <summary>
        /// Returns the search to its no-match state and re-arms wrapping. The match list is cleared
        /// in place, so it must already exist.
        /// </summary>
        private void ResetSearchPlaceStatus()
        {
            currentSelectionIndex = -1;
            tempPageIndex = -1;
            isOtherPage = false;
            isReplaced = false;
            isReplacing = false;
            editTextFindSelectionList.Clear();
            editTextFindSelection = null;
            canLoop = true;
        }

        #endregion
    }
}
