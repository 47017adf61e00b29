/*
 * Implements WPF scrolling for a paged document panel and paints it from background render jobs.
 * Scroll commands first make this viewer the active one in ParentView, then clamp the new offset
 * into scrollPosition and invalidate both the visual and ScrollOwner. OnRender then takes one of
 * two paths. If isRenderFinish is set, it paints the finished jobTaskList and makes it the new
 * prevJobTaskList. Otherwise, if the viewport moved, it queues a fresh RenderFrame on jobThread
 * and repaints the previous frame while it waits. After painting, PageIndex follows the largest
 * rendered page area and position subscribers are told about visibility; the rest handles
 * deactivating edit boxes and hit-testing widgets and links.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;
using GalleFen.PDFAnnotation.Form;
using MiveVo.AnnotEvent;
using GalleFen.PDFPage.Edit;
using GalleFen.PDFDocument;
using GalleFen.PDFPage;

namespace MiveVo.PdfViewer
{
    internal partial class PagesViewer : Panel, IScrollInfo
    {
        #region IScrolllnfo Implement

        /// <summary>
        /// Scrolls down by one tenth of the viewport height, for example 80 units for an 800-unit
        /// viewport. It passes isWheel true, so the single, double and book modes can snap the
        /// result through CheckSingleModeOffset.
        /// </summary>
        public void LineDown()
        {
            // Claims the active view in a parent that hosts several viewers, so later input goes
            // here; it writes only when the index differs.
            if (ParentView != null)
                if (ParentView.ActiveViewIndex != PagesViewerId) ParentView.ActiveViewIndex = PagesViewerId;
            // A hidden vertical bar means the content already fits, so nothing scrolls.
            if (ScrollOwner?.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                SetVerticalOffsetSkip(VerticalOffset + ViewportHeight / 10, false, true, -1);
        }

        /// <summary>
        /// Horizontal steps have no page snapping; SetHorizontalOffset only clamps them.
        /// </summary>
        public void LineLeft()
        {
            if (ParentView != null)
                if (ParentView.ActiveViewIndex != PagesViewerId) ParentView.ActiveViewIndex = PagesViewerId;
            if (ScrollOwner?.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
                SetHorizontalOffset(HorizontalOffset - ViewportWidth / 10);
        }

        public void LineRight()
        {
            if (ParentView != null)
                if (ParentView.ActiveViewIndex != PagesViewerId) ParentView.ActiveViewIndex = PagesViewerId;
            if (ScrollOwner?.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
                SetHorizontalOffset(HorizontalOffset + ViewportWidth / 10);
        }

        public void LineUp()
        {
            if (ParentView != null)
                if (ParentView.ActiveViewIndex != PagesViewerId) ParentView.ActiveViewIndex = PagesViewerId;
            if (ScrollOwner?.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                SetVerticalOffsetSkip(VerticalOffset - ViewportHeight / 10, false, true, -1);
        }

        /// <summary>
        /// Returns Rect.Empty without moving, so bring-into-view requests from child visuals never
        /// scroll this panel.
        /// </summary>
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            return Rect.Empty;
        }

        /// <summary>
        /// With Ctrl held, the wheel zooms through MouseWheelZoomHandler with false for this
        /// direction. Otherwise it scrolls vertically, or horizontally when only the horizontal bar
        /// is visible. It does nothing at all until renderViewer exists.
        /// </summary>
        public void MouseWheelDown()
        {
            if (renderViewer == null) return;
            if (ParentView != null)
                if (ParentView.ActiveViewIndex != PagesViewerId) ParentView.ActiveViewIndex = PagesViewerId;
            // Reads the live keyboard state, so Ctrl counts only while it is held when the wheel
            // event arrives.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                MouseWheelZoomHandler?.Invoke(this, false);
            }
            else if (ScrollOwner?.ComputedVerticalScrollBarVisibility == Visibility.Visible)
            {
                // The step is ViewportHeight multiplied by ScrollStepDivisor; for example, 0.25
                // with an 800-unit viewport moves 200 units.
                SetVerticalOffsetSkip(VerticalOffset + ViewportHeight * ScrollStepDivisor, false, true, -1);
            }
            else if (ScrollOwner?.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
            {
                SetHorizontalOffset(HorizontalOffset + ViewportWidth * ScrollStepDivisor);
            }
        }

        /// <summary>
        /// Tilt-wheel scrolling uses the same one-tenth width step as LineLeft.
        /// </summary>
        public void MouseWheelLeft()
        {
            if (ParentView != null)
                if (ParentView.ActiveViewIndex != PagesViewerId) ParentView.ActiveViewIndex = PagesViewerId;
            if (ScrollOwner?.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
                SetHorizontalOffset(HorizontalOffset - ViewportWidth / 10);
        }

        public void MouseWheelRight()
        {
            if (ParentView != null)
                if (ParentView.ActiveViewIndex != PagesViewerId) ParentView.ActiveViewIndex = PagesViewerId;
            if (ScrollOwner?.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
                SetHorizontalOffset(HorizontalOffset + ViewportWidth / 10);
        }

        /// <summary>
        /// Mirror of MouseWheelDown: Ctrl zooms with true, otherwise it scrolls up, or left when
        /// only the horizontal bar shows.
        /// </summary>
        public void MouseWheelUp()
        {
            if (renderViewer == null) return;
            if (ParentView != null)
                if (ParentView.ActiveViewIndex != PagesViewerId) ParentView.ActiveViewIndex = PagesViewerId;
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                MouseWheelZoomHandler?.Invoke(this, true);
            }
            else if (ScrollOwner?.ComputedVerticalScrollBarVisibility == Visibility.Visible)
            {
                SetVerticalOffsetSkip(VerticalOffset - ViewportHeight * ScrollStepDivisor, false, true, -1);
            }
            else if (ScrollOwner?.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
            {
                SetHorizontalOffset(HorizontalOffset - ViewportWidth * ScrollStepDivisor);
            }
        }

        /// <summary>
        /// Moves one full viewport down through the wheel-flagged snapping path.
        /// </summary>
        public void PageDown()
        {
            if (ParentView != null)
                if (ParentView.ActiveViewIndex != PagesViewerId) ParentView.ActiveViewIndex = PagesViewerId;
            if (ScrollOwner?.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                SetVerticalOffsetSkip(VerticalOffset + ViewportHeight, false, true, -1);
        }

        /// <summary>
        /// Without a horizontal bar it falls back to MouseWheelUp, so page-left moves back
        /// vertically, or zooms if Ctrl is held.
        /// </summary>
        public void PageLeft()
        {
            if (ParentView != null)
                if (ParentView.ActiveViewIndex != PagesViewerId) ParentView.ActiveViewIndex = PagesViewerId;
            if (ScrollOwner?.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
            {
                SetHorizontalOffset(HorizontalOffset - ViewportWidth);
            }
            else if (renderViewer != null)
            {
                MouseWheelUp();
            }
        }

        /// <summary>
        /// Without a horizontal bar it falls back to MouseWheelDown, moving forward vertically or
        /// zooming with Ctrl.
        /// </summary>
        public void PageRight()
        {
            if (ParentView != null)
                if (ParentView.ActiveViewIndex != PagesViewerId) ParentView.ActiveViewIndex = PagesViewerId;
            if (ScrollOwner?.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
            {
                SetHorizontalOffset(HorizontalOffset + ViewportWidth);
            }
            else if (renderViewer != null)
            {
                MouseWheelDown();
            }
        }

        /// <summary>
        /// Goes through SetVerticalOffset, so CheckSingleModeOffset receives isWheel false here,
        /// while PageDown passes true.
        /// </summary>
        public void PageUp()
        {
            if (ParentView != null)
                if (ParentView.ActiveViewIndex != PagesViewerId) ParentView.ActiveViewIndex = PagesViewerId;
            if (ScrollOwner?.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                SetVerticalOffset(VerticalOffset - ViewportHeight);
        }

        /// <summary>
        /// Clamps the offset to [0, ExtentWidth - ViewportWidth]. For example, with an extent of
        /// 1200 and a viewport of 1000, a request of 500 becomes 200. A viewport wider than the
        /// extent always forces 0. Nothing happens while scrollEnable is false.
        /// </summary>
        public void SetHorizontalOffset(double offset)
        {
            if (!scrollEnable) return;

            if (offset < 0 || ViewportWidth > ExtentWidth)
            {
                offset = 0;
            }
            else if (offset + ViewportWidth > ExtentWidth)
            {
                offset = ExtentWidth - ViewportWidth;
            }

            // Skips the repaint and the scrollbar refresh when clamping lands on the current
            // value, as happens with repeated scrolling at an edge.
            if (scrollPosition.X != offset)
            {
                scrollPosition.X = offset;
                // The repaint makes OnRender see a new view rectangle and queue a render for it.
                InvalidateVisual();
                ScrollOwner?.InvalidateScrollInfo();
            }
        }

        /// <summary>
        /// Entry point for scrollbar dragging and other IScrollInfo callers; it always runs the
        /// snapping check with isWheel false.
        /// </summary>
        public void SetVerticalOffset(double offset)
        {
            SetVerticalOffsetSkip(offset);
        }

        /// <summary>
        /// Clamps like SetHorizontalOffset, then adjusts the offset for single, double and book
        /// modes. With skipCheck false, the renderer snaps the offset relative to the current page.
        /// With skipCheck true, the shown page is taken from the offset, or from pageIndex when one
        /// is given. Continuous modes keep the plain clamped value.
        /// </summary>
        public void SetVerticalOffsetSkip(double offset, bool skipCheck = false, bool isWheel = false, int pageIndex = -1)
        {
            if (!scrollEnable) return;

            if (offset < 0 || ViewportHeight > ExtentHeight)
            {
                offset = 0;
            }
            else if (offset + ViewportHeight > ExtentHeight)
            {
                offset = ExtentHeight - ViewportHeight;
            }

            if (scrollPosition.Y != offset)
            {
                bool isInRange = true;
                if (skipCheck == false)
                {
                    if (renderViewer != null)
                    {
                        if (ModeView == ViewMode.Single || ModeView == ViewMode.Double || ModeView == ViewMode.Book)
                        {
                            // Points ArrangeShowIndex at the current page's element before
                            // snapping, so the renderer computes the new offset from the page now
                            // on screen.
                            int currentIndex = PageIndex;
                            VirtualElement velement = renderViewer.GetVirtualElementByPageIndex(currentIndex);
                            if (velement != null)
                            {
                                renderViewer.ArrangeShowIndex = velement.RenderIndex;
                            }
                        }
                    }
                    // May replace the offset with a page-aligned one chosen by the renderer.
                    offset = CheckSingleModeOffset(offset, isWheel, out isInRange);
                }
                else if (renderViewer != null)
                {
                    if (ModeView == ViewMode.Single || ModeView == ViewMode.Double || ModeView == ViewMode.Book)
                    {
                        VirtualElement velement = null;
                        // Picks the first element either starting inside [offset, offset +
                        // ViewportHeight] or containing offset, and stops at the first hit. For
                        // example, with offset 1000, viewport 800, and tops of 0 (height 900) and
                        // 950, the first fails both tests and the second contains 1000, so the
                        // second is chosen.
                        for (int i = 0; i < renderViewer.VirtualElementList.Count; i++)
                        {
                            var vitem = renderViewer.VirtualElementList[i];
                            if (velement == null && vitem.Top >= offset && offset + ViewportHeight >= vitem.Top)
                            {
                                velement = vitem;
                            }

                            if (offset >= vitem.Top && offset <= vitem.Top + vitem.ShowHeight)
                            {
                                velement = vitem;
                            }

                            if (velement != null) break;
                        }

                        if (velement != null)
                        {
                            renderViewer.ArrangeShowIndex = velement.RenderIndex;
                        }
                        // An explicit page overrides the search. If the viewport's bottom runs
                        // past that page's bottom, the offset is pulled back, but never above the
                        // page top. For example, with top 2000, height 1000, viewport 800 and
                        // offset 2500: 3300 > 3000, so the offset becomes max(2000, 2200) = 2200.
                        if (pageIndex != -1)
                        {
                            var velement1 = renderViewer.GetVirtualElementByPageIndex(pageIndex);
                            renderViewer.ArrangeShowIndex = velement1.RenderIndex;
                            if (renderViewer.ArrangeShowIndex >= 0 && renderViewer.ArrangeShowIndex < renderViewer.VirtualElementList.Count)
                            {
                                velement1 = renderViewer.VirtualElementList[renderViewer.ArrangeShowIndex];
                                if (offset + ViewportHeight > Helpers.GetDpiUnrelatedNum(velement1.Top + velement1.ShowHeight))
                                {
                                    offset = Math.Max(Helpers.GetDpiUnrelatedNum(velement1.Top), Helpers.GetDpiUnrelatedNum(velement1.Top + velement1.ShowHeight) - ViewportHeight);
                                }
                            }
                        }
                    }
                }

                // Stores the final offset, then refreshes the owner's scrollbars and repaints,
                // which queues the new view.
                scrollPosition.Y = offset;
                ScrollOwner?.InvalidateScrollInfo();
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Converts the offset and viewport to DPI-related whole numbers, lets renderViewer choose
        /// the page-mode offset, converts back and clamps again. needLoad stays true when the mode
        /// or renderer does not apply.
        /// </summary>
        private double CheckSingleModeOffset(double offset, bool isWheel, out bool needLoad)
        {
            needLoad = true;
            if (ModeView == ViewMode.Single || ModeView == ViewMode.Double || ModeView == ViewMode.Book)
            {
                if (renderViewer != null)
                {
                    // A larger target than the current position means the move is downward.
                    bool isDownUp = scrollPosition.Y < offset;
                    offset = renderViewer.GetSingleModeOffset((int)Helpers.GetDpiRelatedNum(HorizontalOffset), (int)Helpers.GetDpiRelatedNum(offset), (int)Helpers.GetDpiRelatedNum(ViewportWidth), (int)Helpers.GetDpiRelatedNum(ViewportHeight), isDownUp, isWheel, out needLoad);
                    offset = Helpers.GetDpiUnrelatedNum(offset);
                    // The renderer's answer can fall outside the extent, so the same clamp as
                    // SetVerticalOffsetSkip is applied again.
                    if (offset < 0 || ViewportHeight > ExtentHeight)
                    {
                        offset = 0;
                    }
                    else if (offset + ViewportHeight > ExtentHeight)
                    {
                        offset = ExtentHeight - ViewportHeight;
                    }
                }
            }

            return offset;
        }

        /// <summary>
        /// Clearing LastViewRect makes the next OnRender treat the view as changed and requeue
        /// work; the fit mode is then reapplied for the new size.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            if (renderViewer != null)
            {
                LastViewRect = Rect.Empty;
                ChangFitMode(ModeFit);
            }
        }
        #endregion
        /// <summary>
        /// Sets PageIndex to the page with the largest rendered rectangle in the finished frame.
        /// For example, if page 3 shows 800x200 = 160000 and page 4 shows 800x600 = 480000,
        /// PageIndex becomes 4. Ties keep the earlier page because the comparison is strict. Any
        /// exception leaves PageIndex unchanged.
        /// </summary>
        private void ProcessCurrentPageIndex()
        {
            try
            {
                if (jobTaskList != null && jobTaskList.Job != null)
                {
                    //先计算每一页的面积
                    double maxArea = 0.0f;//所有job中的唯一最大值
                    int maxPageIndex = -1;

                    foreach (RenderJobItem eachTask in jobTaskList.Job)
                    {
                        foreach (RangeRect item in eachTask.RenderTaskList)
                        {
                            // Empty rectangles are ignored, so a frame with no visible area leaves
                            // maxPageIndex at -1 and PageIndex untouched.
                            if (item.RectRange.Width > 0 && item.RectRange.Height > 0)
                            {
                                var area = item.RectRange.Width * item.RectRange.Height;
                                if (area > maxArea)
                                {
                                    maxArea = area;
                                    maxPageIndex = item.PageIndex;
                                }
                            }
                        }
                    }
                    // Assigns only on a change, so the setter does not run on every frame.
                    if (maxPageIndex != -1 && PageIndex != maxPageIndex)
                    {
                        PageIndex = maxPageIndex;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// On a finished frame it paints that frame with its annotation visuals and frees the
        /// previous frame. Otherwise it requeues work when the view rectangle changed, and in the
        /// meantime paints the previous frame so the view is not left blank.
        /// </summary>
        private void RenderNormalMode(DrawingContext dc)
        {
            // A zero-sized viewport has nothing to lay out or paint.
            if (ViewportWidth == 0 || ViewportHeight == 0)
            {
                return;
            }

            dc.DrawRectangle(PageBackgroundBrush, null, ClientRect);
            // isRenderFinish is cleared here so each finished frame is painted through this path
            // only once.
            if (isRenderFinish)
            {
                // The cached images are dropped because the fresh frame now supersedes them.
                LastRenderImage = null;
                LastViewImage = null;
                isRenderFinish = false;
                renderViewer.PaintRenderElement(dc, jobTaskList.Job);
                // Compare mode builds no annotation visuals; its queued frames set RenderAnnot
                // instead.
                if (MouseMode != MouseModes.PDFCompare)
                {
                    // BuildRenderAnnot returns visuals that no longer belong to the frame, and
                    // ClearRenderVisualElement removes them. RebuildAnnot is then reset so later
                    // frames reuse the existing visuals.
                    var tempDeleteList = renderViewer.BuildRenderAnnot(this, jobTaskList.Job, ref MultiSelectAnnotList, RebuildAnnot);
                    ClearRenderVisualElement(tempDeleteList);
                    renderViewer.PaintRenderAnnot(this, jobTaskList.Job);
                    RebuildAnnot = false;
                }
                if (selectTextInfo != null)
                {
                    renderViewer.PaintTextSelectRange(dc, selectTextInfo, jobTaskList);
                }
                if (DrawCompareHit)
                {
                    renderViewer.PaintCompareRect(dc, CompareRect, ComparePageIndex, jobTaskList, DrawComparePen);
                }
                ImagePickHelper.Draw(dc, jobTaskList);

                // The old frame must be freed before prevJobTaskList is overwritten, or its
                // reference would be lost.
                FreeRenderMemory(prevJobTaskList);
                FreeCachePage();
                prevJobTaskList = jobTaskList;
                NotifyRenderPosition(prevJobTaskList);
            }
            else
            {
                // Render background.
                Rect currViewRect = new Rect((int)HorizontalOffset, (int)VerticalOffset, (int)ViewportWidth, (int)ViewportHeight);
                // merge decides whether the old frame is repainted while waiting. It becomes false
                // only when width and height both change by more than 100 units, for example
                // 800x600 to 1400x1000, and then only the background is drawn.
                bool merge = true;
                if (LastViewRect != currViewRect)
                {
                    // Only a size change re-lays out the pages; a plain scroll reuses the existing
                    // arrangement.
                    if ((int)LastViewRect.Width != (int)ViewportWidth || (int)LastViewRect.Height != (int)ViewportHeight)
                    {
                        Size nSize = new Size((int)ViewportWidth, (int)ViewportHeight);
                        if (Math.Abs(prevSize.Width - nSize.Width) > 100 && Math.Abs(prevSize.Height - nSize.Height) > 100)
                        {
                            merge = false;
                        }
                        prevSize = nSize;

                        // The extent from ArrangePage feeds UpdateScrollInfo, so the scrollbars
                        // match the new layout before the visible range is computed.
                        extendSize = renderViewer.ArrangePage(Helpers.GetDpiRelatedNum(ViewportHeight));
                        renderViewer.AdjustAlign((int)Helpers.GetDpiRelatedNum(ViewportWidth));
                        UpdateScrollInfo(extendSize);
                    }

                    LastViewRect = currViewRect;
                    // The returned pair's Key and Value bound the visible range and become
                    // RenderStart and RenderEnd of the job.
                    var renderRange = renderViewer.SetChildVisibleRange(Helpers.GetDpiRelatedRect(currViewRect), this);
                    var renderFrame = renderViewer.GetRenderTask(renderRange);
                    // An empty task list queues nothing, and the old frame simply stays on screen.
                    if (renderFrame.Count > 0)
                    {
                        RenderFrame jobitem = new RenderFrame();
                        jobitem.Doc = Document;
                        jobitem.Job = renderFrame;
                        jobitem.RenderStart = renderRange.Key;
                        jobitem.RenderEnd = renderRange.Value;
                        jobitem.ZoomFactor = renderViewer.ZoomFactor;
                        jobitem.DrawMode = DrawMode;
                        if (DrawMode == DrawModes.Draw_Mode_Custom)
                        {
                            jobitem.CustomBgColor = CustomBgColor;
                        }
                        if(MouseMode == MouseModes.PDFCompare)
                        {
                            jobitem.RenderAnnot = true;
                        }
                        jobitem.cacheEnable = cacheEnable;
                        //放入排队队列
                        jobThread.AddTask(jobitem, true);
                        // Signals the worker's wait event after adding the job, so the worker
                        // picks it up.
                        jobThread.WaitEvent.Set();
                    }
                }
                if (merge)
                {
                    // A cached LastRenderImage is drawn as one bitmap, with its pixel size
                    // converted to DPI-unrelated units; without one, the previous frame's elements
                    // are repainted.
                    if (LastRenderImage == null)
                    {
                        renderViewer.PaintRenderElement(dc, prevJobTaskList.Job);
                    }
                    else
                    {
                        dc.DrawImage(LastRenderImage, Helpers.GetDpiUnrelatedRect(new Rect(0, 0, (int)LastRenderImage.Width, (int)LastRenderImage.Height)));
                    }

                    if (MouseMode != MouseModes.PDFCompare)
                    {
                        renderViewer.PaintRenderAnnot(this, prevJobTaskList.Job);
                    }
                    if (selectTextInfo != null)
                    {
                        renderViewer.PaintTextSelectRange(dc, selectTextInfo, prevJobTaskList);
                    }
                    if (DrawCompareHit)
                    {
                        renderViewer.PaintCompareRect(dc, CompareRect, ComparePageIndex, jobTaskList, DrawComparePen);
                    }
                    ImagePickHelper.Draw(dc, jobTaskList);

                    NotifyRenderPosition(prevJobTaskList);
                }
            }
        }

        /// <summary>
        /// Same two-path structure as RenderNormalMode, for PDFEdit mode. Annotations are painted
        /// straight into dc, text and image edit blocks are built from the frame, and queued jobs
        /// are flagged TextEditRender. There is no merge check, so the previous frame is always
        /// repainted while waiting.
        /// </summary>
        private void RenderTextEditMode(DrawingContext dc)
        {
            dc.DrawRectangle(PageBackgroundBrush, null, ClientRect);

            if (isRenderFinish)
            {
                LastRenderImage = null;
                LastViewImage = null;
                isRenderFinish = false;
                renderViewer.PaintRenderElement(dc, jobTaskList.Job);
                // Annotation visuals are rebuilt here, but no list of stale annotation visuals is
                // taken or cleared.
                renderViewer.BuildRenderAnnot(this, jobTaskList.Job, ref MultiSelectAnnotList, RebuildAnnot);
                renderViewer.PaintRenderAnnotToVisual(this, dc, jobTaskList.Job);
                var tempTextEditList = renderViewer.BuildTextEditBlock(this, jobTaskList.Job, MultiSelectEditList, RebuildAnnot);
                // While a find or replace selection is active, the matching edit block is looked
                // up by text-area index and page and then highlighted. isReplacing is cleared so
                // the replace flag applies to one frame. The lookup can yield null when that block
                // is not in this frame.
                if (editTextFindSelection != null)
                {
                    var nowEditItem = tempTextEditList.Where(x => x.EditIndex == editTextFindSelection.GetTextAreaIndex() && x.PageIndex == editTextFindSelection.GetPageIndex()).FirstOrDefault();
                    HighlightSelection(nowEditItem, editTextFindSelection, isReplacing);
                    isReplacing = false;

                }
                RebuildAnnot = false;

                // Removes text edit visuals that the builder reported as no longer present.
                ClearTextEditElement(tempTextEditList);

                var tempImageEditList = renderViewer.BuildImageEditBlock(this, jobTaskList.Job, MultiSelectEditList);

                // Removes stale image edit visuals in the same way.
                ClearImageEditElement(tempImageEditList);

                renderViewer.PaintTextEdit(this, jobTaskList.Job);
                // Runs after the edit blocks are painted, so multi-selection works on the current
                // visuals.
                PDFEditMultiSelectProcess();


                if (selectTextInfo != null)
                {
                    renderViewer.PaintTextSelectRange(dc, selectTextInfo, jobTaskList);
                }

                FreeRenderMemory(prevJobTaskList);
                FreeCachePage();
                prevJobTaskList = jobTaskList;
                NotifyRenderPosition(prevJobTaskList);
            }
            else
            {
                // Render background.
                Rect currViewRect = new Rect((int)HorizontalOffset, (int)VerticalOffset, (int)ViewportWidth, (int)ViewportHeight);
                // Compares truncated integer rectangles, so sub-pixel movement does not requeue a
                // render.
                if (LastViewRect != currViewRect)
                {
                    if ((int)LastViewRect.Width != (int)ViewportWidth || (int)LastViewRect.Height != (int)ViewportHeight)
                    {
                        Size nSize = new Size((int)ViewportWidth, (int)ViewportHeight);
                        prevSize = nSize;

                        extendSize = renderViewer.ArrangePage(Helpers.GetDpiRelatedNum(ViewportHeight));
                        renderViewer.AdjustAlign((int)Helpers.GetDpiRelatedNum(ViewportWidth));
                        UpdateScrollInfo(extendSize);
                    }

                    LastViewRect = currViewRect;
                    var renderRange = renderViewer.SetChildVisibleRange(Helpers.GetDpiRelatedRect(currViewRect), this);
                    var renderFrame = renderViewer.GetRenderTask(renderRange);
                    if (renderFrame.Count > 0)
                    {
                        RenderFrame jobitem = new RenderFrame();
                        jobitem.Doc = Document;
                        jobitem.Job = renderFrame;
                        jobitem.RenderStart = renderRange.Key;
                        jobitem.RenderEnd = renderRange.Value;
                        jobitem.ZoomFactor = renderViewer.ZoomFactor;
                        jobitem.cacheEnable = cacheEnable;
                        jobitem.TextEditRender = true;
                        jobitem.DrawMode = DrawMode;
                        if (DrawMode == DrawModes.Draw_Mode_Custom)
                        {
                            jobitem.CustomBgColor = CustomBgColor;
                        }
                        //放入排队队列
                        jobThread.AddTask(jobitem, true);
                    }
                }



                // The previous frame, or its cached bitmap, is always shown until the queued
                // edit-mode job finishes.
                if (LastRenderImage == null)
                {
                    renderViewer.PaintRenderElement(dc, prevJobTaskList.Job);

                }
                else
                {
                    dc.DrawImage(LastRenderImage, Helpers.GetDpiUnrelatedRect(new Rect(0, 0, (int)LastRenderImage.Width, (int)LastRenderImage.Height)));
                }
                renderViewer.PaintRenderAnnotToVisual(this, dc, prevJobTaskList.Job);
                renderViewer.PaintTextEdit(this, prevJobTaskList.Job);
                PDFEditMultiSelectProcess();

                if (selectTextInfo != null)
                {
                    renderViewer.PaintTextSelectRange(dc, selectTextInfo, prevJobTaskList);
                }

                NotifyRenderPosition(prevJobTaskList);
            }
        }

        /// <summary>
        /// Releases the draw tool, then, if a renderer exists, updates PageIndex from a finished
        /// frame before painting. This must come first because the render methods clear
        /// isRenderFinish and move jobTaskList into prevJobTaskList. Nothing is painted while
        /// renderViewer is null.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            if (ToolManager != null)
            {
                ToolManager.ReleaseDrawTool(null);
            }
            if (renderViewer != null)
            {
                if (isRenderFinish)
                {
                    ProcessCurrentPageIndex();
                }

                if (MouseMode == MouseModes.PDFEdit)
                {
                    RenderTextEditMode(dc);
                }
                else
                {
                    RenderNormalMode(dc);
                }
            }
        }
        #region Render Notify

        /// <summary>
        /// For each subscriber whose page lies in the rendered page range, finds that page's task,
        /// scales the raw page rectangle by ZoomFactor and shifts it by PaintBorder. It then tests
        /// the result against the viewport and notifies on intersection. A subscriber that was
        /// visible before and is not now gets a single IsVisible false event. The list is copied
        /// first, so handlers may change it.
        /// </summary>
        private void NotifyRenderPosition(RenderFrame jobItem)
        {
            if (renderViewer != null && PoistionNotifyList.Count > 0)
            {
                foreach (PoistionNotify item in PoistionNotifyList.ToArray())
                {
                    if (item.HasEvent)
                    {
                        bool justLoaded = false;
                        bool isOnViewPort = false;
                        PoistionNotifyEventArgs notifyArgs = new PoistionNotifyEventArgs();
                        if (item.PageIndex >= renderViewer.RenderPageStart && item.PageIndex <= renderViewer.RenderPageEnd)
                        {
                            foreach (RenderJobItem job in jobItem.Job)
                            {
                                for (int i = 0; i < job.RenderTaskList.Count; i++)
                                {
                                    var task = job.RenderTaskList[i];
                                    if (task.PageIndex == item.PageIndex)
                                    {
                                        justLoaded = true;
                                        // Example with zoom 2: raw (10, 20, 100, 50) becomes (20,
                                        // 40, 200, 100). With PaintBorder converting to (300,
                                        // -60), annotRect is (320, -20, 200, 100), which
                                        // intersects the viewport at the origin.
                                        Rect rawRect = new Rect(item.RawPageLeft * jobItem.ZoomFactor, item.RawPageTop * jobItem.ZoomFactor, item.RawWidth * jobItem.ZoomFactor, item.RawHeight * jobItem.ZoomFactor);
                                        Rect annotRect = new Rect(rawRect.Left + Helpers.GetDpiUnrelatedNum(task.PaintBorder.Left), rawRect.Top + Helpers.GetDpiUnrelatedNum(task.PaintBorder.Top), rawRect.Width, rawRect.Height);
                                        Rect currViewRect = new Rect(0, 0, ViewportWidth, ViewportHeight);
                                        notifyArgs.ViewPortHeight = ViewportHeight;
                                        notifyArgs.ViewPortWidth = ViewportWidth;
                                        if (currViewRect.IntersectsWith(annotRect))
                                        {
                                            notifyArgs.IsVisible = true;
                                            notifyArgs.RawNotify = item;
                                            notifyArgs.ViewLeft = rawRect.Left + Helpers.GetDpiUnrelatedNum(task.PaintBorder.Left);
                                            notifyArgs.ViewTop = rawRect.Top + Helpers.GetDpiUnrelatedNum(task.PaintBorder.Top);
                                            notifyArgs.ViewWidth = rawRect.Width;
                                            notifyArgs.ViewHeight = rawRect.Height;
                                            notifyArgs.PaintBorder = task.PaintBorder;
                                            item.LastVisible = true;
                                            item.Notify(this, notifyArgs);
                                            isOnViewPort = true;
                                            break;
                                        }
                                        else if (annotRect.Bottom < 0)
                                        {
                                            notifyArgs.PlaceTop = true;
                                        }
                                        else if (annotRect.Bottom >= ViewportHeight)
                                        {
                                            notifyArgs.PlaceTop = false;
                                        }

                                        // Only the first task for the page is examined; justLoaded
                                        // then ends the outer loop too.
                                        break;
                                    }
                                }

                                if (justLoaded) break;
                            }
                        }

                        // Raises the hide event only on a visible-to-hidden change, so hidden
                        // subscribers are not notified every frame.
                        if (item.LastVisible && !isOnViewPort)
                        {
                            notifyArgs.IsVisible = false;
                            item.LastVisible = false;
                            item.Notify(this, notifyArgs);
                        }
                    }
                }
            }
        }

        #endregion
        /// <summary>
        /// Sorting the TextSelectInfo let the start less than the end.
        /// </summary>
        /// <param name="textInfo"></param>
        /// <returns></returns>
        private TextSelectInfo SortTextSelectInfo(TextSelectInfo textInfo)
        {
            // A null selection is passed through unchanged.
            if (textInfo == null) return textInfo;
            //保持起点自然小于终点
            if (textInfo.StartPage > textInfo.EndPage)
            {
                // Only page order is compared; a selection on one page with reversed points comes
                // back as is.
                return new TextSelectInfo()
                {
                    StartPage = textInfo.EndPage,
                    StartPoint = textInfo.EndPoint,
                    EndPage = textInfo.StartPage,
                    EndPoint = textInfo.StartPoint,
                    PageSelectPointList = textInfo.PageSelectPointList,
                    PageSelectTextRectList = textInfo.PageSelectTextRectList,
                    PageSelectText = textInfo.PageSelectText,
                    PageRotate = textInfo.PageRotate,
                    SelectBrush = textInfo.SelectBrush,
                    RotateRecord = textInfo.RotateRecord
                };
            }
            else
            {
                return textInfo;
            }
        }
        /// <summary>
        /// Clear the annotation when pageview is scrolled/该方法用来清除当前显示的注释，在滚屏的时候调用
        /// Clear all Annotations when modified the page,
        /// And reset multi-selected Annotations
        /// [keepActiveAnnot] the annotation that need to be keepActive.
        /// </summary>
        public void ClearAnnotEditBox(DrawingVisual keepActiveAnnot = null, bool isClearAnnot = true)
        {
            // With isClearAnnot true, annotation visuals are deactivated and redrawn, except
            // multi-selected ones; keepActiveAnnot plays no part in that branch. Otherwise text
            // edit visuals and image edit visuals are deactivated, except the one passed as
            // keepActiveAnnot.
            if (isClearAnnot)
            {
                // Iterates over a snapshot, so redraw side effects cannot disturb the loop.
                foreach (VisualElement item in AnnotControlList.ToArray())
                {
                    if (item.StatueActive != ActiveStatue.NoActive)
                    {
                        if (MultiSelectAnnotList.Contains(item)) continue;
                        item.StatueActive = ActiveStatue.NoActive;
                        // The OpenDraw, Draw, CloseDraw sequence repaints the visual in its
                        // inactive state.
                        item.OpenDraw();
                        item.Draw();
                        item.CloseDraw();
                    }
                }
            }
            else
            {
                foreach (TextEditVisual item in TextEditControlList.ToArray())
                {
                    if (item.StatueActive != ActiveStatue.NoActive)
                    {
                        if (item == keepActiveAnnot) continue;

                        if (item.StatueActive == ActiveStatue.Actived)
                        {
                            // Only an element in Actived state has a live edit to end, and it is
                            // ended before its state is changed.
                            item.EndEdit();
                        }
                        item.StatueActive = ActiveStatue.NoActive;
                        item.OpenDraw();
                        item.Draw();
                        item.CloseDraw();
                    }
                }
                // Image visuals are reset whatever their state, and their clip state is cleared as
                // well.
                foreach (ImageEditVisual item in ImageEditControlList.ToArray())
                {
                    if (item == keepActiveAnnot) continue;

                    item.StatueActive = ActiveStatue.NoActive;
                    item.IsClipState = false;
                    item.OpenDraw();
                    item.Draw();
                    item.CloseDraw();
                }
            }
        }

        /// <summary>
        /// First clears form-fill state on every widget, then hit-tests the click. IsWidgetOrLink
        /// reports 1 for a widget, 2 for a link and 0 otherwise. Every path returns false, so
        /// callers act on the out values.
        /// </summary>
        internal bool PressedInAnnotRectForViewerMode(Point clickPoint, out int IsWidgetOrLink, out VisualElement hitElement)
        {
            IsWidgetOrLink = 0;
            hitElement = null;

            foreach (var item in AnnotControlList)
            {
                if (item.AnnotCore.Type == GalleFen.PDFAnnotation.C_ANNOTATION_TYPE.C_ANNOTATION_WIDGET)
                {
                    var wv = item as WidgetView;
                    // Removes the fill state and redraws, so only the widget hit below can
                    // re-enter form filling.
                    if (wv.IsFormFill)
                    {
                        wv.RemoveClean();
                        wv.IsFormFill = false;
                        wv.OpenDraw();
                        wv.Draw();
                        wv.CloseDraw();
                    }

                }
            }
            // VisualTreeHelper.HitTest returns the topmost visual under the point, so an
            // overlapping annotation on top wins.
            var hitResult = System.Windows.Media.VisualTreeHelper.HitTest(this, clickPoint);
            if (hitResult != null && hitResult.VisualHit is VisualElement)
            {
                VisualElement ve = hitResult.VisualHit as VisualElement;
                if (ve.AnnotCore.Type == GalleFen.PDFAnnotation.C_ANNOTATION_TYPE.C_ANNOTATION_WIDGET)
                {
                    hitElement = ve;
                    var wv = ve as WidgetView;
                    // A right-click on a list box is reported as a widget hit but does not start
                    // press handling.
                    if (Mouse.RightButton != MouseButtonState.Pressed || wv.WidgeType != C_WIDGET_TYPE.WIDGET_LISTBOX)
                    {
                        // Widgets enter form-fill state on press except in FormEditTool mode.
                        wv.IsFormFill = MouseMode == MouseModes.FormEditTool ? false : true;
                        ve.HandleAnnotPress(clickPoint);
                    }
                    IsWidgetOrLink = 1;
                    return false;
                }
                else if (ve.AnnotCore.Type == GalleFen.PDFAnnotation.C_ANNOTATION_TYPE.C_ANNOTATION_LINK)
                {
                    hitElement = ve;
                    IsWidgetOrLink = 2;
                    return false;
                }
            }
            return false;
        }
    }
}
