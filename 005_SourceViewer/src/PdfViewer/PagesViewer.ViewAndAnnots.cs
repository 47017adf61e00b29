/*
 * Changes zoom, view mode, fit mode and page spacing, navigates to pages, and removes, creates and
 * synchronises annotations on the viewer. Each layout change follows the same order: push the new
 * setting to renderViewer, clear LastViewRect, call ArrangePage to get the new extent in
 * extendSize, call AdjustAlign, and only then set the scroll offsets. Offsets are computed from
 * positions read before the re-layout, so the same content stays under the pointer or at the top.
 * Annotation edits go to the document first, then to the page's DocAnnots and AnnotControlList,
 * then to MultiSelectAnnotList. After that the affected pages are rebound and renderViewer
 * repaints the annotations.
 */
using GalleFen.Import;
using GalleFen.PDFDocument;
using GalleFen.PDFPage;
using MiveVo;
using MiveVo.AnnotEvent;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;

namespace MiveVo.PdfViewer
{
    internal partial class PagesViewer : Panel, IScrollInfo
    {
        /// <summary>
        /// Keeps the content under the mouse pointer fixed while the zoom changes, and always
        /// switches the fit mode to FitFree. It does nothing when there is no renderViewer, when
        /// zooming is disabled, or when the requested value equals the current ZoomFactor. That
        /// check runs before clamping.
        /// </summary>
        public void Zoom(double currentZoom)
        {
            if (renderViewer == null || ZoomFactor == currentZoom || !zoomEnable)
                return;
            LastViewRect = Rect.Empty;
            ModeFit = FitMode.FitFree;
            // The old zoom is kept so that positions measured at the old scale can be rescaled to
            // the new one.
            double currentZoomTemp = ZoomFactor;
            // Clamps the zoom to the range 0.01 to 10. A request of 12 becomes 10 and a request of
            // 0.005 becomes 0.01.
            ZoomFactor = currentZoom > 10 ? 10 : currentZoom;
            ZoomFactor = ZoomFactor < 0.01 ? 0.01 : ZoomFactor;
            // The paged modes anchor on page coordinates from ConvertViewPointToPage. The other
            // modes anchor on whichever virtual element lies under the pointer.
            if (ModeView == ViewMode.Book || ModeView == ViewMode.Double || ModeView == ViewMode.Single)
            {
                long offsetY = 0;
                int offsetX = 0;
                int pageIndex = -1;
                Point point = Mouse.GetPosition(this);
                Point pagePoint = new Point(0, 0);
                // Captured before re-layout. Its Left and Top are read only after ArrangePage has
                // run.
                VirtualElement virtualElement = renderViewer.GetVirtualElementByPageIndex(PageIndex);
                renderViewer.ConvertViewPointToPage(point, out pageIndex, out pagePoint);
                if (pageIndex != -1)
                {
                    // Scales the page point from the old zoom to the new one and subtracts the
                    // pointer position, both in device units. With a DPI factor of 1, page X 300
                    // at old zoom 1.0 and new zoom 2.0 gives 600; with the pointer at X 100 the
                    // offset is 500.
                    offsetX = (int)(pagePoint.X / currentZoomTemp * ZoomFactor - Helpers.GetDpiRelatedNum(point.X));
                    offsetY = (int)(pagePoint.Y / currentZoomTemp * ZoomFactor - Helpers.GetDpiRelatedNum(point.Y));
                }
                // The new zoom and fit mode must reach renderViewer before ArrangePage, otherwise
                // the layout is computed at the old scale.
                renderViewer.ZoomFactor = ZoomFactor;
                renderViewer.ModeFit = ModeFit;
                extendSize = renderViewer.ArrangePage(Helpers.GetDpiRelatedNum(ViewportWidth));
                renderViewer.AdjustAlign((int)Helpers.GetDpiRelatedNum(ViewportWidth));
                if (virtualElement != null)
                {
                    // The offsets so far are relative to the page, so the element's position is
                    // added to make them absolute within the content.
                    offsetX = virtualElement.Left + (int)(offsetX);
                    offsetY = virtualElement.Top + offsetY;
                }
                // Offsets are converted back to DPI-unrelated units before scrolling.
                SetHorizontalOffset(Helpers.GetDpiUnrelatedNum(offsetX));
                SetVerticalOffsetSkip(Helpers.GetDpiUnrelatedNum((double)offsetY), true, false, -1);
            }
            else
            {
                Point point = Mouse.GetPosition(this);
                // Finds the element under the pointer, with the pointer, offsets and viewport all
                // given in device units.
                int index = renderViewer.GetVirtualElementIndexAtPos(Helpers.GetDpiRelatedPoint(point), (int)Helpers.GetDpiRelatedNum(HorizontalOffset), (int)Helpers.GetDpiRelatedNum(VerticalOffset), (int)Helpers.GetDpiRelatedNum(ViewportWidth), (int)Helpers.GetDpiRelatedNum(ViewportHeight));
                VirtualElement virtualElement = renderViewer.GetVirtualElementAtIndex(index);
                int offsetTop = 0;
                int offsetLeft = 0;
                if (virtualElement != null)
                {
                    // Distance from the element's top to the pointer, divided by the old zoom to
                    // get an unscaled value. Example: pointer Y 50 plus VerticalOffset 950 is
                    // 1000; with element Top 800 and old zoom 2 the result is 100.
                    offsetTop = (int)((Helpers.GetDpiRelatedNum(point.Y + VerticalOffset) - virtualElement.Top) / currentZoomTemp);
                    offsetLeft = (int)((Helpers.GetDpiRelatedNum(point.X + HorizontalOffset) - virtualElement.Left) / currentZoomTemp);
                    offsetLeft = Helpers.GetDpiUnrelatedNum(offsetLeft);
                    offsetTop = Helpers.GetDpiUnrelatedNum(offsetTop);
                }
                renderViewer.ZoomFactor = ZoomFactor;
                renderViewer.ModeFit = ModeFit;
                extendSize = renderViewer.ArrangePage(Helpers.GetDpiRelatedNum(ViewportWidth));
                renderViewer.AdjustAlign((int)Helpers.GetDpiRelatedNum(ViewportWidth));
                if (virtualElement != null)
                {
                    // New offset is element top plus the unscaled distance times the new zoom,
                    // minus the pointer. Continuing the example at new zoom 1 with Top now 400:
                    // 400 + 100 - 50 = 450.
                    SetVerticalOffset(Helpers.GetDpiUnrelatedNum((double)virtualElement.Top) + offsetTop * ZoomFactor - point.Y);
                    SetHorizontalOffset(Helpers.GetDpiUnrelatedNum(virtualElement.Left) + offsetLeft * ZoomFactor - point.X);
                }
                else
                {
                    // With no element under the pointer, the whole offset is scaled proportionally
                    // and the pointer position is subtracted.
                    SetHorizontalOffset(HorizontalOffset / currentZoomTemp * ZoomFactor - point.X);
                    SetVerticalOffset(VerticalOffset / currentZoomTemp * ZoomFactor - point.Y);
                }
            }
            this.InvalidateVisual();
        }

        /// <summary>
        /// Re-lays out pages for a new view mode and keeps the current page at the top. Nothing
        /// changes without a Document, and setting the same mode again is a no-op.
        /// </summary>
        public void ChangeViewMode(ViewMode viewMode)
        {
            if (viewMode == ModeView) return;
            if (Document != null)
            {
                ModeView = viewMode;
                if (renderViewer != null)
                {
                    // The page index is read before the layout changes so that the same page can
                    // be located afterwards.
                    int pageIndex = PageIndex;
                    LastViewRect = Rect.Empty;
                    renderViewer.ModeView = ModeView;
                    // Page extents are recalculated before ArrangePage because the view mode
                    // changes how pages are combined.
                    renderViewer.CalcExtendPageSize();
                    extendSize = renderViewer.ArrangePage(Helpers.GetDpiRelatedNum(ViewportWidth));
                    renderViewer.AdjustAlign((int)Helpers.GetDpiRelatedNum(ViewportWidth));
                    VirtualElement virtualElement = renderViewer.GetVirtualElementByPageIndex(pageIndex);
                    UpdateScrollInfo(extendSize);
                    // Re-applies the current horizontal offset after UpdateScrollInfo has set the
                    // new extent.
                    SetHorizontalOffset(HorizontalOffset);
                    double offsetY = 0;
                    if (virtualElement != null)
                    {
                        // The page's new top becomes the vertical offset. If the page is not
                        // found, the view scrolls to 0.
                        offsetY = Helpers.GetDpiUnrelatedNum((double)virtualElement.Top);
                        if (ModeView == ViewMode.Single || ModeView == ViewMode.Double || ModeView == ViewMode.Book)
                        {
                            // In the paged modes the element's RenderIndex is also recorded as
                            // ArrangeShowIndex.
                            renderViewer.ArrangeShowIndex = virtualElement.RenderIndex;
                        }
                    }
                    SetVerticalOffsetSkip(offsetY, true, false, -1);
                    this.InvalidateVisual();
                }
            }
        }
        /// <summary>
        /// Derives ZoomFactor from the largest item size and the viewport, then keeps the same
        /// content at the top of the view. FitFree and unlisted modes leave the zoom unchanged but
        /// still re-lay out.
        /// </summary>
        public void ChangFitMode(FitMode fitMode)
        {
            if (Document != null)
            {
                ModeFit = fitMode;
                if (renderViewer != null)
                {
                    LastViewRect = Rect.Empty;
                    renderViewer.ModeFit = fitMode;
                    // Item sizes are converted to DPI-unrelated units so they can be compared with
                    // ViewportWidth and ViewportHeight.
                    var itemwidth = Helpers.GetDpiUnrelatedNum(renderViewer.ItemMaxRawWidth);
                    var itemHeight = Helpers.GetDpiUnrelatedNum(renderViewer.ItemMaxRawHeight);
                    var itemCount = renderViewer.ItemMaxCount;

                    var currentZoomTemp = ZoomFactor;

                    switch (ModeFit)
                    {
                        case FitMode.FitHeight:
                            // Fits the height first. If that makes the item wider than the
                            // viewport, it falls back to a width fit. Example: viewport 400 wide
                            // and 800 high, padding 10, item 500 by 790, one item: the height fit
                            // gives 1.0, 500 is more than 400, so the zoom becomes (400 - 10) /
                            // 500 = 0.78.
                            if (itemHeight > 0 && ViewportHeight > RenderPadding)
                            {
                                ZoomFactor = (double)(ViewportHeight - RenderPadding) / itemHeight;
                                if ((itemwidth * ZoomFactor) > ViewportWidth)
                                {
                                    ZoomFactor = (double)(ViewportWidth - RenderPadding * itemCount) / itemwidth;
                                }
                            }
                            break;
                        case FitMode.FitWidth:
                            // The padding is counted once per item across the row. Example:
                            // viewport 1000, padding 10, two items, item width 800 gives (1000 -
                            // 20) / 800 = 1.225. The guard skips the fit when the padding would
                            // fill the viewport.
                            if (itemwidth > 0 && ViewportWidth > RenderPadding * itemCount)
                            {
                                ZoomFactor = (double)(ViewportWidth - RenderPadding * itemCount) / itemwidth;
                            }
                            break;
                        case FitMode.FitSize:
                            ZoomFactor = 1.0;
                            break;
                    }
                    renderViewer.ZoomFactor = ZoomFactor;

                    // The first rendered element is used as the anchor. Its offset from the
                    // current scroll position is rescaled: with VerticalOffset 1200, Top 1000, old
                    // zoom 1 and new zoom 1.5, offsetTop is 300.
                    VirtualElement virtualElement = renderViewer.GetVirtualElementAtIndex(renderViewer.RenderStartIndex);

                    int offsetTop = 0;
                    if (virtualElement != null)
                    {
                        offsetTop = (int)((VerticalOffset - Helpers.GetDpiUnrelatedNum((double)virtualElement.Top)) / currentZoomTemp * ZoomFactor);
                    }

                    extendSize = renderViewer.ArrangePage(Helpers.GetDpiRelatedNum(ViewportHeight));
                    renderViewer.AdjustAlign((int)Helpers.GetDpiRelatedNum(ViewportWidth));
                    UpdateScrollInfo(extendSize);
                    // Offsets are restored only when an anchor was found. The horizontal offset is
                    // scaled proportionally.
                    if (virtualElement != null)
                    {
                        SetVerticalOffset(Helpers.GetDpiUnrelatedNum((double)virtualElement.Top) + offsetTop);
                        SetHorizontalOffset(HorizontalOffset / currentZoomTemp * ZoomFactor);
                    }

                    this.InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// The uint is cast to int and compared, so an unchanged value does nothing. The padding
        /// reaches renderViewer even without a Document, but re-layout needs both.
        /// </summary>
        public void SetPageSpacing(uint offset)
        {
            if ((int)offset != RenderPadding)
            {
                RenderPadding = (int)offset;
                if (renderViewer != null)
                {
                    renderViewer.RenderPadding = RenderPadding;
                }
                if (renderViewer != null && Document != null)
                {
                    LastViewRect = Rect.Empty;
                    renderViewer.ModeView = ModeView;
                    renderViewer.CalcExtendPageSize();
                    extendSize = renderViewer.ArrangePage(Helpers.GetDpiRelatedNum(ViewportWidth));
                    renderViewer.AdjustAlign((int)Helpers.GetDpiRelatedNum(ViewportWidth));
                    UpdateScrollInfo(extendSize);
                    this.InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// Scrolls so that a point on the page, given in PDF points of 1/72 inch, sits at the
        /// top-left of the view. Points are converted to device pixels as value / 72 * Dpi *
        /// ZoomFactor: 144 pt at Dpi 96 and zoom 1.5 gives 288 px.
        /// </summary>
        public void GoToPage(int pageIndex, Point pagePosition)
        {
            if (renderViewer != null)
            {
                if (ToolManager != null)
                {
                    // Any active draw tool is released before moving.
                    ToolManager.ReleaseDrawTool(null);
                }
                VirtualElement virtualElement = renderViewer.GetVirtualElementByPageIndex(pageIndex);

                if (virtualElement != null)
                {
                    PageElement pageElement = renderViewer.GetPageElement(pageIndex);

                    if (pageElement != null)
                    {
                        // The horizontal position comes from the page element, and is set only
                        // when one exists. The vertical position comes from the virtual element.
                        SetHorizontalOffset(Helpers.GetDpiUnrelatedNum(pageElement.Left + (pagePosition.X / 72) * Helpers.Dpi * ZoomFactor));
                    }

                    SetVerticalOffsetSkip(Helpers.GetDpiUnrelatedNum(virtualElement.Top + (pagePosition.Y / 72) * Helpers.Dpi * ZoomFactor), true, true, pageIndex);
                    this.InvalidateVisual();
                }
            }
        }

        public void GoToPage(int pageIndex)
        {
            // Goes to the page's top-left corner.
            GoToPage(pageIndex, new Point(0, 0));
        }

        public void EnableScroll(bool isEnable)
        {
            // Only stores the flag.
            scrollEnable = isEnable;
        }

        public void EnableZoom(bool isEnable)
        {
            // Zoom returns early while this flag is false.
            zoomEnable = isEnable;
        }

        /// <summary>
        /// Maps a view point to a page. Returns null with PagePoint (-1, -1) when there is no
        /// renderViewer. When no page is hit, PagePoint holds whatever ConvertViewPointToPage
        /// wrote.
        /// </summary>
        internal PageElement ConvertPointToPage(Point ClickPoint, out Point PagePoint)
        {
            PagePoint = new Point(-1, -1);
            PageElement pageElement = null;
            if (renderViewer != null)
            {
                int pageIndex = -1;
                renderViewer.ConvertViewPointToPage(ClickPoint, out pageIndex, out PagePoint);
                if (pageIndex != -1)
                {
                    // PageElementList is indexed directly by page index here.
                    pageElement = renderViewer.PageElementList[pageIndex];
                }
            }
            return pageElement;
        }

        public bool RemovePageAnnot(int pageIndex, int annotIndex, out AnnotHandlerEventArgs delArgs)
        {
            // The public overload always cleans up the removed visual.
            return RemovePageAnnot(pageIndex, annotIndex, out delArgs, true);
        }

        /// <summary>
        /// Removes annotations given as a map from page index to annotation indices, and collects
        /// event args for each successful removal. Returns true only if at least one was removed.
        /// Pages without a document page or page element are skipped.
        /// </summary>
        public bool RemovePageAnnot(Dictionary<int, List<int>> removeAnnots, out List<AnnotHandlerEventArgs> delArgsList)
        {
            delArgsList = new List<AnnotHandlerEventArgs>();
            if (Document != null  && renderViewer != null)
            {
                var removedAnnotCount = 0;
                foreach (var pageIndex in removeAnnots.Keys)
                {
                    CPDFPage cPDFPage = Document.PageAtIndex(pageIndex, true);
                    PageElement pageElement = renderViewer.PageElementList.Where(x => x.PageIndex == pageIndex).FirstOrDefault();
                    if (cPDFPage != null && pageElement != null)
                    {
                        var removedCount = 0;
                        // The page's annotation data is bound lazily, only when it is still empty.
                        if (pageElement.AnnotCoreList.Count == 0)
                        {
                            pageElement.BindPageAnnotCoreList(Document);
                        }
                        foreach (var annotIndex in removeAnnots[pageIndex])
                        {
                            AnnotData tempData = pageElement.AnnotCoreList.Where(x => x.AnnotIndex == annotIndex).FirstOrDefault();
                            if (tempData != null && tempData.Annot.IsValid())
                            {
                                AnnotHandlerEventArgs deleteArgsT = null;
                                // The event args are built before RemoveAnnot is called.
                                // Annotations with no control get a temporary VisualElement just
                                // to produce args, with ClientRect copied from the cached data.
                                VisualElement deleteVisualT = AnnotControlList.Where(x => x.AnnotIndex == annotIndex && x.PageIndex == pageIndex).FirstOrDefault();
                                if (deleteVisualT != null)
                                {
                                    deleteArgsT = deleteVisualT.GetAnnotEventArgs();
                                }
                                else
                                {
                                    deleteArgsT = VisualElement.Create(tempData.Annot, annotIndex).GetAnnotEventArgs();
                                    deleteArgsT.ClientRect = (Rect)tempData.ClientRect;
                                }
                                // The annotation leaves DocAnnots, the control list and the
                                // selection, and its args are reported, only when the document
                                // removal succeeds.
                                if (tempData.Annot.RemoveAnnot())
                                {
                                    removedCount++;
                                    pageElement.DocAnnots.Remove(tempData.Annot);
                                    if (deleteVisualT != null)
                                    {
                                        deleteVisualT.RemoveClean();
                                        RemoveVisual(deleteVisualT);
                                        MultiSelectAnnotList.Remove(deleteVisualT);
                                    }
                                    delArgsList.Add(deleteArgsT);
                                }
                            }

                        }
                        removedAnnotCount += removedCount;
                        if (removedCount > 0)
                        {
                            // Each control's AnnotIndex is renumbered to its core's position in
                            // its page's DocAnnots. Removing index 1 from A, B, C makes C index 1.
                            // A core no longer in the list gets -1.
                            foreach (var annot in AnnotControlList)
                            {
                                PageElement p1 = renderViewer.PageElementList[annot.PageIndex];
                                annot.AnnotIndex = p1.DocAnnots.IndexOf(annot.AnnotCore);
                            }
                            pageElement.BindAnnotsView(Document, ZoomFactor, pageElement.RenderTask);
                        }
                    }
                }
                // Repainting is done once, after all pages. The elements returned by
                // BuildRenderAnnot are cleared and the cached render and view images are dropped
                // before PaintRenderAnnot.
                if (removedAnnotCount > 0)
                {
                    List<VisualElement> removeAnnotList = renderViewer.BuildRenderAnnot(this, jobTaskList.Job, ref MultiSelectAnnotList, true);
                    ClearRenderVisualElement(removeAnnotList);
                    LastRenderImage = null;
                    LastViewImage = null;
                    renderViewer.PaintRenderAnnot(this, jobTaskList.Job);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes a single annotation, with the same steps as the batch overload. removeClean
        /// decides whether RemoveClean runs before the visual is removed.
        /// </summary>
        internal bool RemovePageAnnot(int pageIndex, int annotIndex, out AnnotHandlerEventArgs delArgs, bool removeClean)
        {
            delArgs = null;
            if (Document != null && renderViewer != null)
            {
                CPDFPage cPDFPage = Document.PageAtIndex(pageIndex, true);
                PageElement pageElement = renderViewer.PageElementList.Where(x => x.PageIndex == pageIndex).FirstOrDefault();
                if (cPDFPage != null && pageElement != null)
                {
                    if (pageElement.AnnotCoreList.Count == 0)
                    {
                        pageElement.BindPageAnnotCoreList(Document);
                    }
                    AnnotData tempData = pageElement.AnnotCoreList.Where(x => x.AnnotIndex == annotIndex).FirstOrDefault();
                    if (tempData != null && tempData.Annot.IsValid())
                    {
                        VisualElement deleteVisual = AnnotControlList.Where(x => x.AnnotIndex == annotIndex && x.PageIndex == pageIndex).FirstOrDefault();
                        if (deleteVisual != null)
                        {
                            delArgs = deleteVisual.GetAnnotEventArgs();
                        }
                        else
                        {
                            VisualElement visualElement = VisualElement.Create(tempData.Annot, annotIndex);
                            delArgs = visualElement.GetAnnotEventArgs();
                            delArgs.ClientRect = (Rect)tempData.ClientRect;
                        }

                        if (tempData.Annot.RemoveAnnot())
                        {

                            pageElement.DocAnnots.Remove(tempData.Annot);
                            if (deleteVisual != null)
                            {
                                if (removeClean)
                                {
                                    deleteVisual.RemoveClean();
                                }
                                RemoveVisual(deleteVisual);
                                MultiSelectAnnotList.Remove(deleteVisual);
                            }
                            //更新注释索引
                            foreach (var annot in AnnotControlList)
                            {
                                // PageElementList is indexed by each control's page index.
                                PageElement p1 = renderViewer.PageElementList[annot.PageIndex];
                                annot.AnnotIndex = p1.DocAnnots.IndexOf(annot.AnnotCore);
                            }
                            pageElement.BindAnnotsView(Document, ZoomFactor, pageElement.RenderTask);
                            List<VisualElement> removeAnnotList = renderViewer.BuildRenderAnnot(this, jobTaskList.Job, ref MultiSelectAnnotList, true);
                            ClearRenderVisualElement(removeAnnotList);
                            LastRenderImage = null;
                            LastViewImage = null;
                            renderViewer.PaintRenderAnnot(this, jobTaskList.Job);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Writes a new annotation of the type in args onto a page through a matching creation
        /// tool. On success args.AnnotIndex is overwritten with the new index and the page is
        /// rebound and repainted. Unsupported types return false with createdArgs null.
        /// </summary>
        public bool CreatePageAnnot(int pageIndex, AnnotHandlerEventArgs args, out object createdArgs)
        {
            createdArgs = null;
            if (Document != null && renderViewer != null)
            {
                PageElement pageElement = renderViewer.PageElementList.Where(x => x.PageIndex == pageIndex).FirstOrDefault();
                if (pageElement != null)
                {
                    // Every listed case replaces this Tool, and the default case returns, so the
                    // plain Tool is never saved.
                    Tool tool = new Tool(args);
                    switch (args.EventType)
                    {
                        case AnnotArgsType.AnnotCircle:
                            tool = new CircleCreate(args);
                            break;
                        case AnnotArgsType.AnnotSquare:
                            tool = new SquareCreate(args);
                            break;
                        case AnnotArgsType.AnnotFreehand:
                            tool = new FreehandCreate(args);
                            break;
                        case AnnotArgsType.AnnotFreeText:
                            tool = new FreeTextCreate(args);
                            break;
                        case AnnotArgsType.AnnotHighlight:
                            tool = new TextHighlightCreate(args);
                            break;
                        case AnnotArgsType.AnnotLine:
                            tool = new LineCreate(args);
                            break;
                        case AnnotArgsType.AnnotSquiggly:
                            tool = new TextSquigglyCreate(args);
                            break;
                        case AnnotArgsType.AnnotStamp:
                            tool = new StampCreate(args);
                            break;
                        case AnnotArgsType.AnnotSticky:
                            tool = new StickyNoteCreate(args);
                            break;
                        case AnnotArgsType.AnnotStrikeout:
                            tool = new TextStrikeoutCreate(args);
                            break;
                        case AnnotArgsType.AnnotUnderline:
                            tool = new TextUnderlineCreate(args);
                            break;
                        case AnnotArgsType.AnnotLink:
                            tool = new LinkAnnotCreate(args);
                            break;
                        case AnnotArgsType.WidgetViewForm:
                            tool = new WidgetCreate(args);
                            break;
                        case AnnotArgsType.AnnotSound:
                            tool = new SoundCreate(args);
                            break;
                        case AnnotArgsType.AnnotRedaction:
                            tool = new RedactionCreate(args);
                            break;
                        default:
                            return false;
                    }
                    tool.PageIndex = pageIndex;
                    tool.ZoomFactor = ZoomFactor;
                    tool.Document = Document;
                    tool.ClientRect = args.ClientRect;
                    // SaveInternal writes the annotation into the document. Nothing is rebound
                    // when it fails.
                    if (tool.SaveInternal())
                    {
                        args.AnnotIndex = tool.AnnotIndex;
                        createdArgs = tool.GetAnnotEventArgs();
                        // The page element is found by PageIndex above but indexed by position
                        // here.
                        PageElement p = renderViewer.PageElementList[pageIndex];
                        p.BindAnnotsView(Document, ZoomFactor, p.RenderTask);
                        List<VisualElement> visualElements = renderViewer.BuildRenderAnnot(this, jobTaskList.Job, ref MultiSelectAnnotList, true);
                        ClearRenderVisualElement(visualElements);
                        renderViewer.PaintRenderAnnot(this, jobTaskList.Job);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the entry, then gives it the next id: the counter is pre-incremented, so ids rise
        /// by one from the counter's prior value.
        /// </summary>
        internal int AddPositionNotify(PoistionNotify notifyData)
        {
            PoistionNotifyList.Add(notifyData);
            notifyData.NotifyId = ++NotifyId;
            return notifyData.NotifyId;
        }

        internal void DelPositionNotify(int notifyId)
        {
            // Ids of -1 or lower are ignored, and an unknown id is a no-op. Only the first
            // matching entry is removed.
            if (notifyId <= -1) return;
            var temp = PoistionNotifyList.Where(x => x.NotifyId == notifyId).FirstOrDefault();
            if (temp != null)
            {
                PoistionNotifyList.Remove(temp);
            }
        }

        internal void InvokeAnnotSyncChanged(AnnotSyncEvent syncEvent)
        {
            // Raised only when there are subscribers.
            AnnotSyncChangedHandler?.Invoke(this, syncEvent);
        }

        /// <summary>
        /// 导致PDF界面与annot参数一致
        /// 数据包括：有修改属性的图集合，注释增删改操作集合
        /// </summary>
        internal bool AnnotSyncChange(AnnotSyncEvent syncEvent)
        {
            // Steps run in a fixed order: attribute updates, edits, history, page images, then
            // forced reload. A null event only clears the selection and returns true. Any
            // exception is swallowed and yields false, so later steps are skipped.
            try
            {
                //当前注释集合处理
                if (renderViewer == null)
                {
                    return false;
                }
                //没有要处理的数据
                if (syncEvent == null)
                {
                    ClearSelectAnnots(false);
                    return true;
                }
                //添加当前空白的注释及Acroform注释等
                if (syncEvent.AnnotEvent != null && syncEvent.AnnotEvent.AnnotItemsList != null
                    && syncEvent.AnnotEvent.AnnotItemsList.Count > 0)
                {
                    AnnotAttribEvent annot = syncEvent.AnnotEvent;
                    ClearSelectAnnots(false);
                    // Items are grouped by distinct page index. Pages past the end of
                    // PageElementList are skipped.
                    foreach (int pageIndex in annot.AnnotItemsList.Select(x => x.PageIndex).Distinct().ToList())
                    {
                        List<AnnotHandlerEventArgs> dictAnnots = annot.AnnotItemsList.Where(x => x.PageIndex == pageIndex).ToList();
                        if (renderViewer.PageElementList.Count > pageIndex)
                        {
                            PageElement pageElementT = renderViewer.PageElementList[pageIndex];
                            List<VisualElement> updateList1 = new List<VisualElement>();
                            foreach (AnnotHandlerEventArgs annotArgs in dictAnnots)
                            {
                                VisualElement visual1 = null;
                                //属性变更的是带注释建的元素，要自行更新原始属性数据
                                if (pageElementT.DocAnnots.Count > annotArgs.AnnotIndex)
                                {
                                    // Refreshes the cached client rect from the document rect,
                                    // converting PDF points to device pixels: left 72 becomes Dpi
                                    // pixels. An item with no cached data is skipped, but an index
                                    // outside DocAnnots still goes on to the control lookup.
                                    CRect cRectT = pageElementT.DocAnnots[annotArgs.AnnotIndex].GetRect();
                                    AnnotData dataT = pageElementT.AnnotCoreList.Where(x => x.AnnotIndex == annotArgs.AnnotIndex).FirstOrDefault();
                                    if (dataT != null)
                                    {
                                        dataT.ClientRect = new RefRect(cRectT.left / 72 * Helpers.Dpi, cRectT.top / 72 * Helpers.Dpi, cRectT.width() / 72 * Helpers.Dpi, cRectT.height() / 72 * Helpers.Dpi);
                                    }
                                    else continue;
                                }
                                //已经在控件库里的可变元素
                                visual1 = FindPageAnnot(annotArgs.PageIndex, annotArgs.AnnotIndex);
                                if (visual1 != null)
                                {
                                    // The event's changed-attribute list is copied onto the args.
                                    // IsNeedDraw and IsNeedSave are false only during
                                    // UpdateAnnotInternal and are set to true afterward, whatever
                                    // they held before.
                                    annotArgs.ChangedAttribList = new List<AnnotAttrib>(annot.ChangedAttribList);
                                    annotArgs.IsNeedDraw = false;
                                    annotArgs.IsNeedSave = false;
                                    visual1.UpdateAnnotInternal(annotArgs);
                                    annotArgs.IsNeedDraw = true;
                                    annotArgs.IsNeedSave = true;
                                }
                                //未绑定的元素
                                else 
                                {
                                    if (annotArgs.AnnotVisual != null)
                                    {
                                        // An annotation with no control is wrapped in a new
                                        // VisualElement around the core carried by the args.
                                        visual1 = new VisualElement(annotArgs.AnnotVisual.AnnotCore, annotArgs.AnnotIndex);
                                    }
                                }
                                // Only items whose args carry an AnnotVisual are collected, and
                                // they take on its active status.
                                if (visual1 != null && annotArgs.AnnotVisual != null)//可以保存的注释，有创建标识
                                {
                                    visual1.StatueActive = annotArgs.AnnotVisual.StatueActive;
                                    updateList1.Add(visual1);
                                }
                            }
                            if (updateList1.Count > 0)
                            {
                                foreach (VisualElement visual in updateList1)
                                {
                                    // Activated elements not yet selected join the selection.
                                    // Without multi-select, the selection is cleared first, so the
                                    // last activated element wins.
                                    if (!MultiSelectAnnotList.Contains(visual) &&
                                        visual.StatueActive == ActiveStatue.Actived)
                                    {
                                        if (!EnableMultiSelectAnnot)
                                        {
                                            ClearSelectAnnots(true);
                                        }
                                        MultiSelectAnnotList.Add(visual);
                                    }
                                }
                                // The page is rebound and the render list rebuilt, with the
                                // returned list ignored. Then each collected element is redrawn
                                // with OpenDraw, Draw and CloseDraw.
                                pageElementT.BindAnnotsView(Document, ZoomFactor, pageElementT.RenderTask);
                                renderViewer.BuildRenderAnnot(this, jobTaskList.Job, ref MultiSelectAnnotList, false);
                                //绘制新创建的注释
                                foreach (VisualElement element in updateList1)
                                {
                                    // Widget需要重新生成缓存图片
                                    if (element is WidgetView)
                                    {
                                        ((WidgetView)element).widgetImage = null;
                                    }
                                    element.OpenDraw();
                                    element.Draw();
                                    element.CloseDraw();
                                }

                            }
                        }
                    }
                }
                //对已有注释的删改操作
                if (syncEvent.EditEventList != null && syncEvent.EditEventList.Count > 0)
                {
                    ClearSelectAnnots(false);
                    // Distinct page indices are collected for rebinding after all edits have been
                    // applied.
                    IEnumerable<int> pageRemove = syncEvent.EditEventList.Select(x => x.PageIndex).Distinct();

                    foreach (AnnotEditEvent annotEdit in syncEvent.EditEventList)
                    {
                        if (annotEdit.EditAction == ActionType.Del)
                        {
                            // A deletion only removes the control. The document annotation is not
                            // touched here.
                            VisualElement visual1 = AnnotControlList.Where(x =>
                                x.AnnotIndex == annotEdit.AnnotIndex && x.PageIndex == annotEdit.PageIndex).FirstOrDefault();
                            if (visual1 != null)
                            {
                                RemoveVisual(visual1);
                            }
                        }
                        if (annotEdit.EditAction == ActionType.Modify)
                        {
                            VisualElement visual1 = FindPageAnnot(annotEdit.PageIndex, annotEdit.AnnotIndex);
                            if (visual1 == null)
                            {
                                // With no existing control, a Modify edit is wrapped from
                                // EditAnnotArgs.AnnotVisual. If that is null, the exception is
                                // caught below and the method returns false.
                                visual1 = new VisualElement(annotEdit.EditAnnotArgs.AnnotVisual.AnnotCore, annotEdit.AnnotIndex);
                            }
                            visual1.StatueActive = annotEdit.EditAnnotArgs.AnnotVisual.StatueActive;
                            if (!MultiSelectAnnotList.Contains(visual1) &&
                                        visual1.StatueActive == ActiveStatue.Actived)
                            {
                                if (!EnableMultiSelectAnnot)
                                {
                                    ClearSelectAnnots(true);
                                }
                                MultiSelectAnnotList.Add(visual1);
                            }
                        }
                    }
                    //重新绑定修改后相关的页面视图内注释
                    foreach (int pageIndex in pageRemove)
                    {
                        // PageElementList is indexed by page index for each distinct page.
                        PageElement pageElementT = renderViewer.PageElementList[pageIndex];
                        pageElementT.BindAnnotsView(Document, ZoomFactor, pageElementT.RenderTask);
                    }
                    //重载可见页的注释
                    ReloadVisibleAnnots();
                }
                if (syncEvent.HistoryItemGroup != null && syncEvent.HistoryItemGroup.HistoryItemList.Count > 0)
                {
                    // The history group goes to the undo manager only when it has items.
                    UndoManager.AddChange(syncEvent.HistoryItemGroup);
                }
                //页面image更新
                if (syncEvent.PageImageDict != null)
                {
                    ImagePickHelper.SetPageImageDict(syncEvent.PageImageDict);
                    // Setting ForceReload to false on the event skips the reload below, because
                    // new page images already cause a full invalidate.
                    syncEvent.ForceReload = false;
                    InvalidateVisual();
                }
                //强制重载注释
                if (syncEvent.ForceReload)
                {
                    ReloadVisibleAnnots();
                }
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Scans every control and keeps the last match, so duplicates resolve to the latest entry.
        /// Returns null when none matches.
        /// </summary>
        internal VisualElement FindPageAnnot(int pageIndex, int annotIndex)
        {
            VisualElement ret = null;
            foreach (VisualElement visual in AnnotControlList)
            {
                if (visual.PageIndex == pageIndex && visual.AnnotIndex == annotIndex)
                {
                    ret = visual;
                }

            }
            return ret;
        }

    }
}
