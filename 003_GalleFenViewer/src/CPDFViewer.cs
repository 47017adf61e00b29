/*
 * Displays a PDF document as a scrollable WPF element by grouping per-page view data into virtual
 * nodes, which are rows of one or two pages. It lays those nodes out in scroll coordinates at the
 * current zoom, and reports the resulting extent and offsets to a hosting ScrollViewer through
 * IScrollInfo. Each refresh turns the visible part of the layout into a RenderFrame of paint and
 * source rectangles and queues it on a render thread. The finished frame is marshalled back to the
 * dispatcher, handed to the background and annotation layers, and drawn from OnRender. The node
 * lists, zoomFactor, ScrollPoint and ExtendSize are shared by every step, so InitDoc must run
 * before layout, zoom or navigation calls do anything.
 */
using GalleFen.PDFDocument;
using MiveVo.Helper;
using MiveVo.Layer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Security.Policy;
using System.Diagnostics;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalleFen.PDFAnnotation;
using System.Windows.Threading;
using MiveVo.BaseObject;

namespace MiveVo
{
    /// <summary>
    /// The container of PDF document and PDF document's display settings.
    /// </summary>
    public class CPDFViewer : FrameworkElement, IScrollInfo
    {
        /// <summary>
        /// Display the PDF.
        /// </summary>
        /// <param name="newDoc">The PDF document that will be displayed.</param>
        public void InitDoc(CPDFDocument newDoc)
        {
            // Resets both offsets before the new nodes exist. Clamping with Max(0, …) runs last,
            // so the result is 0 whatever the old extent was, unless scrolling on that axis is
            // turned off.
            document = newDoc;
            // The lists are null before the first document is shown, hence the null-conditional
            // calls.
            pageNodes?.Clear();
            virtualNodes?.Clear();
            SetVerticalOffset(0, false);
            SetHorizontalOffset(0, false);
            // pageNodes holds one entry per page, while virtualNodes groups those entries into
            // rows according to the current view mode.
            pageNodes = PageViewHelper.GetPageViewData(newDoc);
            virtualNodes = PageViewHelper.GetVirtualNodes(pageNodes, view);
            // The fit-width and fit-height formulas read node Width and Height divided by the
            // current zoomFactor, so the nodes must be sized once before that zoom can be derived.
            if (fit == FitModes.FitWidth || fit == FitModes.FitHeight)
            {
                CalcView();
            }
            // UpDataRenderFrame recomputes the zoom and layout again before it queues the first
            // frame for the new document.
            zoomFactor = CalcZoomForFitMode(fit);
            CalcView();
            UpDataRenderFrame();
        }
        /// <summary>
        /// Returns the currently used PDF document.
        /// </summary>
        /// <returns>The PDF document being used.</returns>
        public CPDFDocument GetDocument()
        {
            return this.document;
        }
        /// <summary>
        /// Defines how the PDF document will be displayed.
        /// </summary>
        /// <param name="newView">The way the PDF document will be displayed.</param>
        public void SetViewMode(ViewModes newView)
        {
            // Selecting the mode already in use returns without relaying out or regrouping
            // anything.
            if (newView != view)
            {
                view = newView;
                // Grouping depends on the mode (one page per row, or two), so the rows are rebuilt
                // rather than reused.
                virtualNodes?.Clear();
                if (pageNodes!=null && pageNodes.Count >0)
                {
                    // With no pages the cleared list is kept, and CalcView then returns at once
                    // because the list is empty.
                    virtualNodes = PageViewHelper.GetVirtualNodes(pageNodes, view);
                }
                // Only the layout and extent change here; no render frame is queued until
                // UpDataRenderFrame runs.
                CalcView();
            }
        }
        /// <summary>
        /// Defines how the PDF document will be resized.
        /// </summary>
        /// <param name="fitMode">The way the PDF document will be displayed.</param>
        public void SetFitMode(FitModes fitMode)
        {
            // Only stored. CalcZoomForFitMode applies it on the next InitDoc or UpDataRenderFrame.
            fit = fitMode;
        }
        // Sets rendering mode.
        /// <summary>
        /// Set the rendering mode of the PDF document.
        /// </summary>
        /// <param name="drawModes">The rendering mode of the PDF document.</param>
        public void SetDrawModes(DrawModess drawModes)
        {
            // Copied into every RenderFrame built afterwards; frames already queued keep their old
            // value.
            this.drawModes = drawModes;
        }
        /// <summary>
        /// Sets the spacing between the PDF document and its home page.
        /// </summary>
        /// <param name="point">Space between the top and top.X represents horizontal spacing. Y represents vertical spacing.</param>
        public void SetRenderSpaces(Point point)
        {
            // X is the gap between the two pages of a row, and Y is the gap above the first row
            // and between rows. The new value applies at the next layout.
            renderSpaces = point; 
        }
        /// <summary>
        /// Sets the background used by the PDF document.
        /// </summary>
        /// <param name="pdfBackground">Background used by PDF documents.</param>
        public void SetPDFBackground(uint pdfBackground)
        {
            // Copied into each RenderFrame and into each RenderData built after this call.
            this.backgroundForPDF = pdfBackground;
        }
        /// <summary>
        /// Sets the home page zoom ratio.
        /// </summary>
        /// <param name="zoom">Zoom ratio of home page of PDF document.</param>
        /// <returns>Success returns YES, otherwise NO.</returns>
        public bool SetZoom(double zoom)
        {
            // Zero and negative ratios are rejected before any state is touched.
            if (zoom <= 0)
            {
                return false;
            }
            // Neither branch of ZoomForSlider queues a render frame, so the new zoom appears once
            // UpDataRenderFrame runs.
            ZoomForSlider(zoom);
            return true;
        }
        private void ZoomForSlider(double zoom)
        {
            // Exact equality check: asking for the ratio already in use changes nothing, including
            // the fit mode.
            if (zoomFactor == zoom)
            {
                return;
            }
            // The cursor position relative to this element is the anchor that should stay over the
            // same page content after zooming.
            Point pos = Mouse.GetPosition(this);
            double newVOffset = 0;
            double newHOffset = 0;
            // Switching to FitZoom makes CalcZoomForFitMode return zoomFactor on later refreshes,
            // so a fit mode no longer overrides the chosen ratio.
            fit = FitModes.FitZoom;
            switch (view)
            {
                case ViewModes.Single:
                case ViewModes.Double:
                case ViewModes.Book:
                    // PagePos is in scaled pixels of the page under the cursor. Dividing by the
                    // old zoom and multiplying by the new one rescales it. For example, Y 300 at
                    // zoom 1.5 with new zoom 2 becomes 400, and a cursor at Y 100 leaves an offset
                    // of 300 past the node top.
                    GetMousePointToPage(out int pageIndexl, out Point pagePosl);
                    if (pageIndexl != -1)
                    {
                        newHOffset = (pagePosl.X / zoomFactor) * zoom - pos.X;
                        newVOffset = (pagePosl.Y / zoomFactor) * zoom - pos.Y;
                    }
                    // The anchor node is the one holding the page that the last frame reported as
                    // most visible, not necessarily the page under the cursor.
                    VirtualNode virtualNodel = currentRenderFrame != null ? GetVirtualNodeByPageIndex(currentRenderFrame.PageIndex) : null;
                    // Recomputes node sizes and tops for the new ratio and returns the new extent,
                    // so the offsets set below are clamped against the new size.
                    ExtendSize = ArrangePage(ViewportWidth, zoom);
                    AdjustAlign((int)ViewportWidth, zoom);
                    // Updated before the offsets are applied, unlike the continuous branch, which
                    // updates it last.
                    zoomFactor = zoom;
                    if (virtualNodel != null)
                    {
                        // Without a current frame the anchor offsets are applied from zero rather
                        // than from a node's position.
                        newHOffset = virtualNodel.Left + newHOffset;
                        // The cast to long drops the fractional part of the vertical offset.
                        newVOffset = (long)(virtualNodel.Top + newVOffset);
                    }
                    SetHorizontalOffset(newHOffset,true);
                    SetVerticalOffset(newVOffset,true);
                    break;
                case ViewModes.SingleContinuous:
                case ViewModes.DoubleContinuous:
                case ViewModes.BookContinuous:
                    //Depending on the mouse cursor position, obtain the record.

                    VirtualNode rec = GetVirtualElementIndexAtPos(pos, (int)HorizontalOffset, (int)VerticalOffset, (int)ViewportWidth, (int)ViewportHeight);
                    //The scaling ratio has been changed to an arbitrary ratio. Zoom to the new zoom ratio and place it at the mouse cursor.
                    if (rec != null)
                    {
                        // Converts the cursor's distance below the row top into unscaled units,
                        // truncated to an int. Offset 900, cursor Y 100, row top 800 and zoom 2
                        // give (100+900-800)/2 = 100.
                        newVOffset = (int)((pos.Y + VerticalOffset - rec.Top) / zoomFactor);
                        newHOffset = (int)((pos.X + HorizontalOffset - rec.Left) / zoomFactor);
                    }

                    // ArrangePage mutates the same VirtualNode objects, so rec.Top read below is
                    // the row's position at the new zoom.
                    ExtendSize = ArrangePage(ViewportWidth, zoom);
                    AdjustAlign((int)ViewportWidth, zoom);

                    // scroll to offset
                    if (rec != null)
                    {
                        // Places the same unscaled point back under the cursor. With 100 unscaled
                        // units at new zoom 3 the offset becomes the new row top + 300 - cursor Y.
                        SetVerticalOffset(rec.Top + (newVOffset * zoom) - pos.Y, true);
                        SetHorizontalOffset(rec.Left + (newHOffset * zoom) - pos.X, true);
                    }
                    else
                    {
                        // With no row under the cursor, the current offset is rescaled instead.
                        // Offset 900 at zoom 1.5 going to 3 gives 1800 minus the cursor position,
                        // and this relies on zoomFactor still holding the old ratio.
                        SetHorizontalOffset(HorizontalOffset / zoomFactor * zoom - pos.X, true);
                        SetVerticalOffset(VerticalOffset / zoomFactor * zoom - pos.Y, true);
                    }

                    // Set only after scrolling, because the fallback above divides by the previous
                    // ratio.
                    zoomFactor = zoom;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Returns the first row in the visible range whose vertical span contains the cursor in
        /// document coordinates, or null. The horizontal arguments play no part in the match.
        /// </summary>
        private VirtualNode GetVirtualElementIndexAtPos(Point CursorPos, int NextHorizontalOffset, int NextVerticalOffset, int ViewWidth, int ViewHeight)
        {
            var startEndIndex = GetVirtualElement(NextVerticalOffset, ViewHeight);

            // The i > -1 test ends the loop immediately when GetVirtualElement found no starting
            // row and returned -1.
            for (int i = startEndIndex.Key; i <= startEndIndex.Value && i > -1; i++)
            {
                VirtualNode rec = virtualNodes[i];

                if (rec.Top <= CursorPos.Y + NextVerticalOffset && rec.Top + rec.Height > CursorPos.Y + NextVerticalOffset)
                {
                    return rec;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the first virtual node and the last virtual node index
        /// </summary>
        /// <param name="NextVerticalOffset">Target vertical offset.</param>
        /// <param name="ViewHeight">Height of the view area.</param>
        /// <returns>[key=startVirtualNodeIdx, value=endVirtualNodeIdx]</returns>
        private KeyValuePair<int, int> GetVirtualElement(long NextVerticalOffset, int ViewHeight)
        {
            // The start row is found by summing row heights from zero rather than reading Top, and
            // -1 is returned as the start when the offset lies past every row.
            int nodeIdx = -1;

            double startHeightOffset = 0;
            double endHeightOffset = 0;

            for (int i = 0; i < virtualNodes.Count; i++)
            {
                // With three rows of height 500 and offset 1200, the running ranges are [0,500),
                // [500,1000) and [1000,1500), so index 2 is chosen.
                if (NextVerticalOffset >= startHeightOffset && NextVerticalOffset < startHeightOffset + virtualNodes[i].Height)
                {
                    nodeIdx = i;
                    // The end scan measures from the found row's real bottom (Top + Height).
                    endHeightOffset = virtualNodes[i].Height + virtualNodes[i].Top;
                    break;
                }
                startHeightOffset += virtualNodes[i].Height;
            }

            // From here on the offset means the viewport's bottom edge.
            NextVerticalOffset += ViewHeight;
            int endIdx = nodeIdx;
            bool isNextPageLastPage = false;
            // Looks for the first later row whose span, measured above the previous bottom,
            // contains the viewport bottom.
            for (int i = nodeIdx + 1; i < virtualNodes.Count; i++)
            {
                if (NextVerticalOffset > endHeightOffset && NextVerticalOffset <= endHeightOffset + virtualNodes[i].Height)
                {
                    endIdx = i;
                    isNextPageLastPage = true;
                    break;
                }
                endHeightOffset = virtualNodes[i].Height + virtualNodes[i].Top;
            }
            // When the viewport bottom lies beyond every later row, the range runs to the last
            // row. On an empty list Count - 1 is -1, so the start index is kept.
            if (endHeightOffset <= NextVerticalOffset && !isNextPageLastPage)
            {
                endIdx = virtualNodes.Count - 1;
                endIdx = endIdx < 0 ? nodeIdx : endIdx;
            }

            return new KeyValuePair<int, int>(nodeIdx, endIdx);
        }

        /// <summary>
        /// Scroll extent read by ExtentWidth and ExtentHeight and used to clamp both offsets. It is
        /// replaced by the Calc…View methods and by the zoom code via ArrangePage.
        /// </summary>
        internal Size ExtendSize { get; private set; } = new Size(0, 0);

        /// <summary>
        /// Details the arrangement of each virtual node.
        /// </summary>
        /// <param name="ViewportHeight">Depicts the height of the entire virtual node scroll.</param>
        /// <param name="zoom">Zoom ratio of PDF document.</param>
        public Size ArrangePage(double ViewportHeight, double zoom)
        {
            // Rewrites every row's Height, Width and Top from its base size and returns the
            // extent. Base height 800 at zoom 1.5 with spacing 10 gives height 1210, and tops 10,
            // 1220, 2430 for successive rows.
            Size extentSize = new Size(0, 0);
            double renderHeight = renderSpaces.Y;
            double maxwidth = 0;
            // With no rows the returned extent is 0 by 0 and no row is touched.
            if (virtualNodes.Count > 0)
            {
                foreach (VirtualNode item in virtualNodes)
                {
                    item.Height = item.BaseHeight * zoom + renderSpaces.Y;
                    item.Width = item.BaseWidth * zoom + (item.Count - 1) * renderSpaces.Y;
                    item.Top = renderHeight;

                    renderHeight += item.Height;
                    maxwidth = Math.Max(maxwidth, item.Width);
                }
                //When in "single" or "bidirectional" mode, make up for the insufficient height display.
                if (view == ViewModes.Single || view == ViewModes.Double || view == ViewModes.Book)
                {
                    // In paged modes, space is added below the last row so it can be scrolled to
                    // the top. A 900 viewport with a last row of 610 adds 290, and a row at least
                    // as tall as the viewport adds nothing.
                    double verticatllSpace = virtualNodes[virtualNodes.Count - 1].Height < ViewportHeight ? (int)ViewportHeight - virtualNodes[virtualNodes.Count - 1].Height : 0;
                    renderHeight += verticatllSpace;
                }


                extentSize.Width = maxwidth;
                extentSize.Height = renderHeight;
            }
            return extentSize;
        }
        /// <summary>
        /// Apply arrangement to each virtual node.
        /// </summary>
        /// <param name="ViewportWidth">Depiction of the overall virtual node scroll width.</param>
        /// <param name="zoom">Zoom ratio of PDF document.</param>
        public void AdjustAlign(int ViewportWidth, double zoom)
        {
            // Centres the widest base width in the viewport and each row within that width. Does
            // nothing with no rows or a non-positive viewport width.
            if (virtualNodes.Count > 0 && ViewportWidth > 0)
            {
                int width = (int)virtualNodes.Max(x => x.BaseWidth);
                // Viewport 1000 and widest base 600 at zoom 1.5 give (1000 - 900) / 2 = 50.
                double newPositionX = (ViewportWidth - width * zoom) / 2;
                // When the content is wider than the viewport, rows start at 0 instead of a
                // negative position.
                newPositionX = newPositionX < 0 ? 0 : newPositionX;
                foreach (VirtualNode page in virtualNodes)
                {
                    // A row of base width 400 in that example gets (900 - 600) / 2 = 150, plus 50,
                    // so Left is 200.
                    page.Left = (int)((width * zoom - page.BaseWidth * zoom) / 2) + (int)newPositionX;
                    // Per-page placement inside the row is delegated to VirtualNode, given the
                    // vertical spacing as an int and the current zoomFactor.
                    page.ArrangePagePosition((int)renderSpaces.Y, zoomFactor);
                }
            }
        }

        /// <summary>
        /// Gets the zoom ratio of the PDF document.
        /// </summary>
        /// <returns>Zoom ratio of PDF document.</returns>
        public double GetZoom()
        {
            return zoomFactor;
        }

        /// <summary>
        /// Sets the background color of the PDF document.
        /// </summary>
        /// <param name="brush">Sets the background color of the document.</param>
        public void SetRenderBackground(SolidColorBrush brush)
        {
            // Every background layer receives the brush; layers of other types are left alone.
            foreach (BaseLayer item in RenderObjectList)
            {
                switch (item.CurrentType)
                {
                    case LayerType.kBackground:
                        (item as BackgroundLayer)?.SetRenderBackground(brush);
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Release the rendering thread, corresponding to the CPDFView Dispose method.
        /// </summary>
        public void Dispose()
        {
            // Asks the render thread to stop, then blocks until it ends. Layers and the event
            // subscription are left as they are.
            renderThread?.Quit();
            renderThread?.Wait();
        }
        /// <summary>
        /// Controls refreshing of visible pages.
        /// </summary>
        public void UpDataRenderFrame()
        {
            // The zoom is recomputed from the fit mode on each refresh, so fit-width and
            // fit-height follow viewport size changes while FitZoom keeps the current ratio.
            zoomFactor = CalcZoomForFitMode(fit);
            CalcView();
            // Continuous modes render every visible row; paged modes render only one row.
            switch (view)
            {
                case ViewModes.SingleContinuous:
                case ViewModes.DoubleContinuous:
                case ViewModes.BookContinuous:
                    CreateContinuousTask();
                    break;
                case ViewModes.Single:
                case ViewModes.Double:
                case ViewModes.Book:
                    CreateSingleTask();
                    break;
            }

        }
        /// <summary>
        /// Each page movement setting automatically adjusts the vertical offset of the scroll bar.
        /// </summary>
        /// <param name="PageIndex">The page number to be moved.</param>
        /// <param name="pagePosition">The coordinates of the point to be moved.</param>
        public bool GoToPage(int PageIndex, Point pagePosition)
        {
            // Returns false without a document or when no row contains the page.
            if (document != null && PageIndex <= document.PageCount)
            {
                VirtualNode virtualNode = GetVirtualNodeByPageIndex(PageIndex);
                if (virtualNode != null)
                {
                    PageViewData pageNode = GetPageNodeByPageIndex(PageIndex);
                    if (pageNode != null)
                    {
                        // pagePosition is in points, 1/72 inch, converted to pixels with
                        // DpiHelper.Dpi and the zoom. X 72 at Dpi 96 and zoom 2 gives 192.
                        // pageNode.Left is the position that the last CreateContinuousTask
                        // recorded for that page.
                        SetHorizontalOffset(pageNode.Left + pagePosition.X / 72 * DpiHelper.Dpi * zoomFactor, true);
                    }
                    // The public vertical setter also queues a new render frame.
                    SetVerticalOffset(virtualNode.Top + pagePosition.Y / 72 * DpiHelper.Dpi * zoomFactor);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Get the corresponding page number and position in PDF from the coordinates of the mouse in Viewer.
        /// </summary>
        /// <param name="PageIndex">Corresponding page number in PDF.</param>
        /// <param name="PagePoint">Corresponding position in PDF page.</param>
        public void GetMousePointToPage(out int PageIndex, out Point PagePoint)
        {
            // Maps the cursor through the last rendered frame. With no frame, or the cursor over
            // no page, PageIndex stays -1 and PagePoint stays (-1, -1).
            Point mousePoint = Mouse.GetPosition(this);
            PageIndex = -1;
            PagePoint = new Point(-1, -1);
            if (currentRenderFrame == null)
            {
                return;
            }
            foreach (int key in currentRenderFrame.Renders.Keys)
            {
                foreach (RenderData item in currentRenderFrame.Renders[key])
                {
                    // The first piece whose paint rectangle contains the cursor wins, in the order
                    // of the frame's row keys.
                    if (item.PaintRect.Contains(mousePoint))
                    {
                        PageIndex = item.PageIndex;
                        // RenderRect locates the visible piece inside the scaled page. A piece
                        // starting 200 pixels down the page, with the cursor 30 pixels below the
                        // piece's top, gives Y 230.
                        PagePoint = new Point(item.RenderRect.Left + (mousePoint.X - item.PaintRect.Left), item.RenderRect.Top + (mousePoint.Y - item.PaintRect.Top));
                        return;
                    }

                }
            }
        }
        /// <summary>
        /// Gets the page number and display rectangle corresponding to a point in Viewer's coordinate system.
        /// </summary>
        /// <param name="point">Point in Viewer coordinate system.</param>
        /// <param name="PageIndex">The page number.</param>
        /// <param name="PaintRect">The rectangular area where the page is displayed.</param>
        public void GetPointPageInfo(Point point, out int PageIndex, out Rect PaintRect, out Rect PageBound)
        {
            // Same lookup as GetMousePointToPage for any viewer point. It returns the visible
            // paint rectangle and the full page bound, both in viewer coordinates.
            PageIndex = -1;
            PaintRect = new Rect();
            PageBound = new Rect();
            if (currentRenderFrame == null)
            {
                return;
            }
            foreach (int key in currentRenderFrame.Renders.Keys)
            {
                foreach (RenderData item in currentRenderFrame.Renders[key])
                {
                    if (item.PaintRect.Contains(point))
                    {
                        PageIndex = item.PageIndex;
                        PaintRect = item.PaintRect;
                        PageBound = item.PageBound;
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// The coordinates of the current mouse position are determined by whether the pattern points to the object.
        /// </summary>
        /// <returns>BaseAnnot object.</returns>
        public BaseAnnot AnnotHitTest()
        {
            // A WPF visual hit test on this element runs first; only when something is hit is the
            // annotation layer consulted.
            Point point = Mouse.GetPosition(this);
            HitTestResult hit = VisualTreeHelper.HitTest(this, point);

            if (hit != null && hit.VisualHit != null)
            {
                foreach (BaseLayer item in RenderObjectList)
                {
                    switch (item.CurrentType)
                    {
                        case LayerType.kAnnot:
                            // Only the first annotation layer in list order is asked; its result,
                            // null included, is returned directly.
                            return (item as AnnotLayer).AnnotHitTest(point);
                        default:
                            break;
                    }
                }
            }
            return null;
        }

        //Manages page layout and pages.
        private List<VirtualNode> virtualNodes { get; set; }
        //Manage page layout and page content.
        private List<PageViewData> pageNodes { get; set; }
        //PDF document.
        private CPDFDocument document { get; set; }
        //Record the rendering of the current page.
        private RenderFrame currentRenderFrame = null;
        /// <summary>
        /// Layout mode used to group pages into rows and to choose between the paged and continuous
        /// calculations.
        /// </summary>
        private ViewModes view { get; set; } = ViewModes.Single;
        /// <summary>
        /// Decides in CalcZoomForFitMode whether zoomFactor is kept or recomputed.
        /// </summary>
        private FitModes fit { get; set; } = FitModes.FitZoom;
        private DrawModess drawModes { get; set; } = DrawModess.Normal;
        /// <summary>
        /// X and Y spacing in pixels; both default to 10.
        /// </summary>
        private Point renderSpaces { get; set; } = new Point(10, 10);
        private UInt32 backgroundForPDF { get; set; } = 0xFFFFFFFF;
        /// <summary>
        /// Multiplier from each page's ViewSize to on-screen pixels. Layout, hit mapping and
        /// GoToPage all read it.
        /// </summary>
        private double zoomFactor { get; set; } = 1.0;
        /// <summary>
        /// Counter passed by reference to each layer's SetResIndex, so every layer added in
        /// InitBaseRenderLayer receives its value in sequence.
        /// </summary>
        private int resourceObjcetIndex = 0;
        //PDF rendering thread.
        internal MiveVo.Helper.RenderThread renderThread { get; private set; } = new MiveVo.Helper.RenderThread();
        /// <summary>
        /// Layer count used for bounds checks in GetVisualChild and returned by GetMaxViewIndex.
        /// Only InitBaseRenderLayer and InsertView set it.
        /// </summary>
        internal int ChildrenCount = 0;
        ////Draw layer list
        private List<BaseLayer> RenderObjectList = new List<BaseLayer>();


        //ScrollInfo
        public bool CanVerticallyScroll { get; set; } = true;
        /// <summary>
        /// When false, the private horizontal setter ignores every request, including resets to 0.
        /// </summary>
        public bool CanHorizontallyScroll { get; set; } = true;

        /// <summary>
        /// Current scroll offsets, X horizontal and Y vertical. Only the private offset setters
        /// replace it.
        /// </summary>
        internal Point ScrollPoint { get; private set; } = new Point(0, 0);

        /// <summary>
        /// (Initialization) PDF display container, and initialization of drawing layers inside the container.
        /// </summary>
        public CPDFViewer()
        {
            // The background layer is created before the annotation layer, so they take list
            // indices 0 and 1 and the shared counter in that order.
            resourceObjcetIndex = 0;
            InitBaseRenderLayer();
            // Subscribed after the layers exist, because a delivered frame is passed straight to
            // them.
            renderThread.OnRenderGenerated += RenderThread_OnRenderGenerated;
        }
        //Drawing layer changed event.
        public event EventHandler DrawChanged;
        /// <summary>
        /// Called on the render thread. Dispatcher.Invoke runs ProcessRender synchronously on the
        /// UI thread, so the render thread waits until the frame has been applied.
        /// </summary>
        private void RenderThread_OnRenderGenerated(object sender, RenderFrame frame)
        {
            RenderProcessDelegate renderProcessDelegate = new RenderProcessDelegate(ProcessRender);
            Dispatcher.Invoke(DispatcherPriority.Normal, renderProcessDelegate, frame);
        }
        // Trigger the drawing layer and the display data processing frame after rendering.
        private void ProcessRender(RenderFrame frame)
        {
            // The layers receive the frame before InvalidateVisual, so the OnRender pass that
            // follows draws the new content. DrawChanged is raised last.
            UpDataLayerRenderFrame(frame);
            InvalidateVisual();
            DrawChanged?.Invoke(this, EventArgs.Empty);
        }

        // Inherit the OnRender method, overwrite the parent class method, and invoke it when rendering is needed.
        protected override void OnRender(DrawingContext drawingContext)
        {
            // The settings data causes the drawing layer in the container to adjust and draw.
            StartDraw();
        }
        /// <summary>
        /// Builds the layout for the current mode. It does nothing until virtualNodes holds rows,
        /// which InitDoc provides.
        /// </summary>
        private void CalcView()
        {
            if (virtualNodes == null || virtualNodes.Count == 0)
            {
                return;
            }
            switch (view)
            {
                case ViewModes.Single:
                    CalcSingleView();
                    break;
                case ViewModes.SingleContinuous:
                    CalcSingleContinuousView();
                    break;
                case ViewModes.Double:
                    CalcDoubleView();
                    break;
                case ViewModes.DoubleContinuous:
                    CalcDoubleContinuousView();
                    break;
                case ViewModes.Book:
                    CalcBookView();
                    break;
                case ViewModes.BookContinuous:
                    CalcBookContinuousView();
                    break;
            }
        }
        /// <summary>
        /// Each row is sized from its first page entry only. Two pages of height 800 at zoom 1 with
        /// gap 10 get tops 10 and 820, and an extent height of 1630.
        /// </summary>
        private void CalcSingleContinuousView()
        {
            double newVerticalOffset = renderSpaces.Y;
            double maxWidth = 0;
            for (int i = 0; i < virtualNodes.Count; i++)
            {
                VirtualNode rec = virtualNodes[i];
                // Rows with no entries keep their previous Top and do not advance the running
                // offset.
                if (rec.Items.Count > 0)
                {
                    PageViewData pvd = rec.Items[0];
                    pvd.Width = pvd.ViewSize.Width * zoomFactor;
                    pvd.Height = pvd.ViewSize.Height * zoomFactor;

                    rec.Width = pvd.Width;
                    rec.Height = pvd.Height;

                    rec.BaseWidth = pvd.ViewSize.Width;
                    rec.BaseHeight = pvd.ViewSize.Height;

                    rec.Top = newVerticalOffset;
                    newVerticalOffset += rec.Height;
                    newVerticalOffset += renderSpaces.Y;
                    maxWidth = Math.Max(rec.Width, maxWidth);
                }
            }
            ExtendSize = new Size(maxWidth, newVerticalOffset);
            // Tells the ScrollViewer to re-read extent and offsets after the layout has changed.
            ScrollOwner?.InvalidateScrollInfo();

        }
        /// <summary>
        /// Two-page rows place their pages side by side with the X gap and take the taller page's
        /// height. Widths 600 and 600 with gap 10 at zoom 1 give 1210.
        /// </summary>
        private void CalcDoubleContinuousView()
        {
            double newVerticalOffset = renderSpaces.Y;
            double maxWidth = 0;

            for (int i = 0; i < virtualNodes.Count; i++)
            {
                VirtualNode rec = virtualNodes[i];

                if (rec.Items.Count > 1)
                {
                    PageViewData renderPage1;
                    PageViewData renderPage2;
                    renderPage1 = rec.Items[0];
                    renderPage2 = rec.Items[1];
                    renderPage1.Width = renderPage1.ViewSize.Width * zoomFactor;
                    renderPage1.Height = renderPage1.ViewSize.Height * zoomFactor;
                    renderPage2.Width = renderPage2.ViewSize.Width * zoomFactor;
                    renderPage2.Height = renderPage2.ViewSize.Height * zoomFactor;
                    rec.BaseWidth = renderPage1.ViewSize.Width + renderSpaces.X + renderPage2.ViewSize.Width;
                    rec.BaseHeight = Math.Max(renderPage1.ViewSize.Height, renderPage2.ViewSize.Height);
                    rec.Width = renderPage1.Width + renderSpaces.X + renderPage2.Width;
                    rec.Height = Math.Max(renderPage1.Height, renderPage2.Height);
                }
                // A row with a single entry, such as the last row of an odd page count, is sized
                // from that page alone.
                if (rec.Items.Count == 1)
                {
                    PageViewData renderPage3;
                    renderPage3 = rec.Items[0];
                    renderPage3.Width = renderPage3.ViewSize.Width * zoomFactor;
                    renderPage3.Height = renderPage3.ViewSize.Height * zoomFactor;

                    rec.BaseHeight = renderPage3.ViewSize.Height;
                    rec.BaseWidth = renderPage3.ViewSize.Width;
                    rec.Width = renderPage3.Width;
                    rec.Height = renderPage3.Height;
                }
                // Every row gets a Top and advances the running offset by its height plus the Y
                // gap, whatever its entry count.
                rec.Top = newVerticalOffset;
                newVerticalOffset += rec.Height;

                newVerticalOffset += renderSpaces.Y;
                maxWidth = Math.Max(rec.Width, maxWidth);
            }
            ExtendSize = new Size(maxWidth, newVerticalOffset);
            ScrollOwner?.InvalidateScrollInfo();
        }
        /// <summary>
        /// Book layout measures rows the same way as double layout; only the row grouping from
        /// GetVirtualNodes differs.
        /// </summary>
        private void CalcBookContinuousView()
        {
            CalcDoubleContinuousView();
        }
        /// <summary>
        /// Adds (viewport height - last row height) to the extent so the last row can reach the
        /// top. Extent 5000, viewport 900 and last row 800 give 5100, while a last row of 1200
        /// reduces it to 4700.
        /// </summary>
        private void CalcBookView()
        {
            CalcBookContinuousView();
            //When in "single" or "two-way" mode, make up for the insufficient height display.
            if (virtualNodes.Count > 0)
            {
                VirtualNode rec = virtualNodes[virtualNodes.Count - 1];
                ExtendSize = new Size(ExtendSize.Width, ExtendSize.Height + this.ViewportHeight - rec.Height);
                ScrollOwner?.InvalidateScrollInfo();
            }
        }
        /// <summary>
        /// Same extra-height rule as CalcBookView, applied to the single-page layout.
        /// </summary>
        private void CalcSingleView()
        {
            CalcSingleContinuousView();
            //When in "single" or "two-way" mode, make up for the insufficient height display.
            if (virtualNodes.Count > 0)
            {
                VirtualNode rec = virtualNodes[virtualNodes.Count - 1];
                ExtendSize = new Size(ExtendSize.Width, ExtendSize.Height + this.ViewportHeight - rec.Height);
                ScrollOwner?.InvalidateScrollInfo();
            }
        }
        /// <summary>
        /// Same extra-height rule, applied to the double-page layout.
        /// </summary>
        private void CalcDoubleView()
        {
            CalcDoubleContinuousView();
            //When in "single" or "two-way" mode, make up for the insufficient height display.
            if (virtualNodes.Count > 0)
            {
                VirtualNode rec = virtualNodes[virtualNodes.Count - 1];
                ExtendSize = new Size(ExtendSize.Width, ExtendSize.Height + this.ViewportHeight - rec.Height);
                ScrollOwner?.InvalidateScrollInfo();
            }
        }
        /// <summary>
        /// Returns 1.0 for FitOriginal and for unknown modes, and also when the viewport size is
        /// zero or there are no rows.
        /// </summary>
        private double CalcZoomForFitMode(FitModes mode)
        {
            double calcZoomFactor = 1.0;
            switch (mode)
            {
                case FitModes.FitWidth:
                    if (ViewportWidth > 0 && virtualNodes != null && virtualNodes.Count > 0)
                    {
                        // Dividing by zoomFactor turns the widest row back into unscaled width.
                        // With width 1210 at zoom 1, viewport 1010 and gap 10, the result is 1000
                        // / 1210, about 0.826.
                        double maxWidth = virtualNodes.Max(x => x.Width) / zoomFactor;
                        calcZoomFactor = (ViewportWidth - renderSpaces.X) / maxWidth;
                    }
                    break;
                case FitModes.FitHeight:
                    if (ViewportHeight > 0 && virtualNodes != null && virtualNodes.Count > 0)
                    {
                        // Same computation against the tallest row and the viewport height minus
                        // the Y gap.
                        double maxHeight = virtualNodes.Max(y => y.Height) / zoomFactor;
                        calcZoomFactor = (ViewportHeight - renderSpaces.Y) / maxHeight;
                    }
                    break;
                case FitModes.FitOriginal:
                    calcZoomFactor = 1.0;
                    break;
                case FitModes.FitZoom:
                    calcZoomFactor = zoomFactor;
                    break;
                default:
                    break;
            }
            return calcZoomFactor;
        }
        // Record the current rendering result and add it to the corresponding bitmapLayer.
        private void UpDataLayerRenderFrame(RenderFrame renderFrame)
        {
            // Kept for the hit tests and for zoom anchoring; a null frame is stored but not passed
            // to any layer.
            currentRenderFrame = renderFrame;
            if (currentRenderFrame != null)
            {
                foreach (BaseLayer item in RenderObjectList)
                {
                    switch (item.CurrentType)
                    {
                        // Annotation layers receive only the annotation list, while background
                        // layers receive the whole frame.
                        case LayerType.kAnnot:
                            (item as AnnotLayer)?.UpdataRenderFrame(renderFrame.AnnotDataList);
                            break;
                        case LayerType.kBackground:
                            (item as BackgroundLayer)?.UpdataRenderFrame(renderFrame);
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Builds one frame covering every row between the first and last visible rows, then queues
        /// it if any page piece is visible.
        /// </summary>
        private void CreateContinuousTask()
        {
            if (virtualNodes == null || virtualNodes.Count == 0)
            {
                return;
            }
            // Viewport rectangle in document coordinates, used to clip each page.
            Rect currentRect = new Rect(HorizontalOffset, VerticalOffset, ViewportWidth, ViewportHeight);

            double viewMaxBottom = this.ViewportHeight + VerticalOffset;
            VirtualNode firstItem = null;
            VirtualNode lastItem = null;
            for (int i = 0; i < virtualNodes.Count; i++)
            {
                VirtualNode rec = virtualNodes[i];
                if (firstItem == null)
                {
                    // The first row whose top lies inside the viewport is taken as the first row.
                    if (rec.Top >= this.VerticalOffset && this.VerticalOffset + this.ViewportHeight >= rec.Top)
                    {
                        firstItem = rec;
                    }
                }
                // A later row that contains the viewport top replaces that choice, so a partly
                // scrolled-off row counts as the first row.
                if (this.VerticalOffset >= rec.Top && this.VerticalOffset <= (rec.Top + rec.Height))
                {
                    firstItem = rec;
                }
                // Rows that end above the viewport bottom move lastItem forward, and the row
                // containing the bottom edge ends the scan.
                if (viewMaxBottom > rec.Top + rec.Height)
                {
                    lastItem = rec;
                }
                if (viewMaxBottom >= rec.Top && viewMaxBottom <= (rec.Top + rec.Height))
                {
                    lastItem = rec;
                    break;
                }


            }
            // Nothing is queued when no row qualifies on either end, such as an offset beyond the
            // content.
            if (firstItem != null && lastItem != null)
            {
                RenderFrame renderFrame = new RenderFrame();
                renderFrame.PDFDoc = document;
                renderFrame.ZoomFactor = zoomFactor;
                renderFrame.DrawModes = drawModes;
                renderFrame.Background = backgroundForPDF;
                double spaceVer = 0;
                // When the visible rows are shorter than the viewport, they are pushed down to
                // centre them. Viewport 900 and rows spanning 600 give 300 / 2 - 10 = 140.
                if (lastItem.Top + lastItem.Height - firstItem.Top < ViewportHeight)
                {
                    spaceVer = ViewportHeight - (lastItem.Top + lastItem.Height - firstItem.Top);
                    spaceVer = spaceVer / 2 - renderSpaces.Y;
                }
                // Indexing virtualNodes by VirtualIndex assumes each row's VirtualIndex equals its
                // position in the list.
                for (int startIdx = firstItem.VirtualIndex; startIdx <= lastItem.VirtualIndex; startIdx++)
                {
                    VirtualNode renderItem = virtualNodes[startIdx];

                    // Centres the row within the larger of extent and viewport width. Extent 1210,
                    // viewport 1000 and row 610 give 300.
                    double newPositionX = Math.Max(0, (Math.Max(ExtentWidth, ViewportWidth) - renderItem.Width) / 2);
                    Rect renderRect = new Rect(newPositionX, renderItem.Top, renderItem.Width, renderItem.Height);
                    // Rows that do not meet the viewport are skipped without any pieces.
                    if (renderRect.IntersectsWith(currentRect))
                    {
                        double childs = newPositionX;
                        List<RenderData> newDatas = new List<RenderData>();
                        foreach (PageViewData pData in renderItem.Items)
                        {
                            // A page shorter than its row is centred vertically inside the row.
                            double pagespaceVer = (renderItem.Height - pData.Height) / 2;
                            double pageY = pagespaceVer + renderItem.Top;
                            Rect pageRect = new Rect(childs, pageY, pData.Width, pData.Height);
                            Rect pageBound = pageRect;
                            // The page position recorded here in document coordinates is what
                            // GoToPage reads as pageNode.Left.
                            pData.Left = (int)childs;
                            childs += pData.Width;
                            childs += renderSpaces.X;
                            pData.Top = pageY;
                            // Rect.Intersect leaves Rect.Empty when there is no overlap, and its
                            // negative-infinity width fails the size test below.
                            pageRect.Intersect(currentRect);


                            if (pageRect.Width > 0 && pageRect.Height > 0)
                            {
                                RenderData rData = new RenderData();
                                // PaintRect is where the piece appears in the viewer. RenderRect
                                // is the same piece within the scaled page, so a page at top 1000
                                // seen from offset 1200 gives RenderRect top 200 and PaintRect top
                                // 0. PageBound is the full page in viewer coordinates.
                                rData.PaintRect = new Rect(pageRect.Left - HorizontalOffset, pageRect.Top - VerticalOffset + spaceVer, pageRect.Width, pageRect.Height);
                                rData.RenderRect = new Rect(Math.Abs(pageBound.Left - pageRect.Left), Math.Abs(pageBound.Top - pageRect.Top), pageRect.Width, pageRect.Height);
                                rData.PageBound = new Rect(pageBound.Left - HorizontalOffset, pageBound.Top - VerticalOffset + spaceVer, pageBound.Width, pageBound.Height);
                                rData.PageIndex = pData.PageIndex;
                                rData.PDFBackground = backgroundForPDF;
                                newDatas.Add(rData);
                            }
                        }
                        if (newDatas.Count > 0)
                        {
                            // Pieces are stored per row index, and rows with nothing visible are
                            // left out.
                            renderFrame.Renders[renderItem.VirtualIndex] = newDatas;
                        }
                    }

                }

                // The frame's PageIndex is the page with the largest visible area; on equal areas
                // the first one found is kept.
                if (renderFrame.Renders.Count > 0)
                {
                    double area = 0;
                    int pageIndex = -1;
                    foreach (KeyValuePair<int, List<RenderData>> keyValuePair in renderFrame.Renders)
                    {
                        for (int i = 0; i < keyValuePair.Value.Count; i++)
                        {
                            double area2 = 0;
                            area2 = keyValuePair.Value[i].PaintRect.Width * keyValuePair.Value[i].PaintRect.Height;
                            if (area < area2)
                            {
                                area = area2;
                                pageIndex = keyValuePair.Value[i].PageIndex;
                            }
                        }
                    }
                    renderFrame.PageIndex = pageIndex;
                    renderThread.AddTask(renderFrame);
                }

            }
        }

        /// <summary>
        /// Paged modes render one row: the row containing the viewport top, otherwise the first row
        /// whose top lies inside the viewport.
        /// </summary>
        private void CreateSingleTask()
        {
            if (virtualNodes == null || virtualNodes.Count == 0)
            {
                return;
            }

            Rect currentRect = new Rect(HorizontalOffset, VerticalOffset, ViewportWidth, ViewportHeight);
            VirtualNode rec = null;
            for (int i = 0; i < virtualNodes.Count; i++)
            {
                VirtualNode record = virtualNodes[i];
                if (rec == null && record.Top >= this.VerticalOffset && this.VerticalOffset + this.ViewportHeight >= record.Top)
                {
                    rec = record;
                }
                if (VerticalOffset >= record.Top && VerticalOffset <= (record.Top + record.Height))
                {
                    rec = record;
                }
                // The scan stops at the first row selected by either test.
                if (rec != null)
                {
                    break;
                }
            }
            if (rec != null)
            {
                RenderFrame renderFrame = new RenderFrame();
                renderFrame.PDFDoc = document;
                renderFrame.ZoomFactor = zoomFactor;
                renderFrame.DrawModes = drawModes;
                renderFrame.Background = backgroundForPDF;
                VirtualNode renderItem = rec;

                // Horizontal centring uses the same rule as the continuous task.
                double newPositionX = Math.Max(0, (Math.Max(ExtentWidth, ViewportWidth) - renderItem.Width) / 2);
                Rect renderRect = new Rect(newPositionX, renderItem.Top, renderItem.Width, renderItem.Height);
                if (renderRect.IntersectsWith(currentRect))
                {
                    double childs = newPositionX;
                    List<RenderData> newDatas = new List<RenderData>();
                    foreach (PageViewData pData in renderItem.Items)
                    {
                        double pagespaceVer = (renderItem.Height - pData.Height) / 2;
                        double pageY = pagespaceVer + renderItem.Top;
                        Rect pageRect = new Rect(childs, pageY, pData.Width, pData.Height);
                        Rect pageBound = pageRect;
                        childs += pData.Width;
                        childs += renderSpaces.X;
                        pageRect.Intersect(currentRect);


                        if (pageRect.Width > 0 && pageRect.Height > 0)
                        {
                            RenderData rData = new RenderData();
                            // A page shorter than the viewport is drawn whole and centred
                            // vertically in the viewport. Viewport 900 and page 800 give a paint
                            // top of 50 and a source top of 0.
                            if (pData.Height < ViewportHeight)
                            {
                                rData.RenderRect = new Rect(Math.Abs(pageBound.Left - pageRect.Left), 0, pageRect.Width, pData.Height);
                                rData.PaintRect = new Rect(pageRect.Left - HorizontalOffset, (ViewportHeight - pData.Height) / 2, pageRect.Width, pData.Height);
                                rData.PageBound = new Rect(pageBound.Left - HorizontalOffset, (ViewportHeight - pData.Height) / 2, pageBound.Width, pData.Height);
                            }
                            else
                            {
                                // A taller page is clipped to the viewport, exactly as in the
                                // continuous task.
                                rData.RenderRect = new Rect(Math.Abs(pageBound.Left - pageRect.Left), Math.Abs(pageBound.Top - pageRect.Top), pageRect.Width, pageRect.Height);
                                rData.PaintRect = new Rect(pageRect.Left - HorizontalOffset, pageRect.Top - VerticalOffset, pageRect.Width, pageRect.Height);
                                rData.PageBound = new Rect(pageBound.Left - HorizontalOffset, pageBound.Top - VerticalOffset, pageBound.Width, pageBound.Height);
                            }

                            rData.PageIndex = pData.PageIndex;
                            rData.PDFBackground = backgroundForPDF;
                            newDatas.Add(rData);
                        }
                    }
                    if (newDatas.Count > 0)
                    {
                        renderFrame.Renders[renderItem.VirtualIndex] = newDatas;

                        // Picks the page with the largest painted area, as in the continuous task.
                        double area = 0;
                        int pageIndex = -1;
                        for (int i = 0; i < newDatas.Count; i++)
                        {
                            double area2 = 0;
                            area2 = newDatas[i].PaintRect.Width * newDatas[i].PaintRect.Height;
                            if (area < area2)
                            {
                                area = area2;
                                pageIndex = newDatas[i].PageIndex;
                            }
                        }
                        renderFrame.PageIndex = pageIndex;
                    }

                }

                // Only frames with at least one visible piece reach the render thread.
                if (renderFrame.Renders.Count > 0)
                {
                    renderThread.AddTask(renderFrame);
                }
            }
        }


        /// <summary>
        /// Indexes the list directly, so list position is treated as the page index. Null is
        /// returned for an out-of-range index or an empty list.
        /// </summary>
        internal PageViewData GetPageNodeByPageIndex(int pageIndex)
        {
            if (pageNodes != null && pageNodes.Count > 0 && pageIndex >= 0 && pageNodes.Count > pageIndex)
            {
                return pageNodes[pageIndex];
            }
            return null;
        }
        /// <summary>
        /// Linear search that returns the first row holding the page, or null.
        /// </summary>
        internal VirtualNode GetVirtualNodeByPageIndex(int pageindex)
        {
            foreach (VirtualNode item1 in virtualNodes)
            {
                foreach (PageViewData item2 in item1.Items)
                {
                    if (item2.PageIndex == pageindex)
                    {
                        return item1;
                    }
                }
            }
            return null;
        }

        //Drawing layer container
        /// <summary>
        /// Exposed get the corresponding index in the drawing layer container.
        /// </summary>
        /// <param name="index">The value of the index.</param>
        /// <returns>Draw layer.</returns>
        protected override Visual GetVisualChild(int index)
        {
            // WPF calls this with indices below VisualChildrenCount; indices outside the range of
            // ChildrenCount throw.
            if (index < 0 || index >= ChildrenCount)
                throw new ArgumentOutOfRangeException("index", index, "out of range");

            return GetChildAtIndex(index);
        }

        /// <summary>
        /// Same bounds rule as GetVisualChild, for internal callers.
        /// </summary>
        internal Visual GetChildAtIndex(int index)
        {
            if (index < 0 || index >= ChildrenCount)
                throw new ArgumentOutOfRangeException("index");
            return RenderObjectList[index];
        }

        /// <summary>
        /// Returns the number of objects in the drawing layer container.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                // Read straight from the list, unlike ChildrenCount.
                return RenderObjectList.Count;
            }
        }
        /// <summary>
        /// Initialize the basic drawing layers: background layer, annotation layer.
        /// </summary>
        private void InitBaseRenderLayer()
        {
            // Each base layer takes its resource index from the shared counter and joins both the
            // logical and visual trees, so WPF lays it out and renders it as a child.
            BackgroundLayer backgroundLayer = new BackgroundLayer();
            backgroundLayer.SetResIndex(ref resourceObjcetIndex);
            AddLogicalChild(backgroundLayer);
            AddVisualChild(backgroundLayer);
            RenderObjectList.Add(backgroundLayer);
            AnnotLayer annotLayer = new AnnotLayer();
            annotLayer.SetResIndex(ref resourceObjcetIndex);
            AddLogicalChild(annotLayer);
            AddVisualChild(annotLayer);
            RenderObjectList.Add(annotLayer);
            // Keeps the bounds-check count in step with the list.
            ChildrenCount = RenderObjectList.Count;
        }

        /// <summary>
        /// Set the rendering mode of the drawing layer.
        /// </summary>
        /// <param name="index">Number.</param>
        /// <param name="draw">Draw layer.</param>
        public void InsertView(int index, BaseLayer draw)
        {
            // The assertion only runs in debug builds. List.Insert throws for an index greater
            // than Count.
            Debug.Assert(RenderObjectList.Count > 0);
            AddLogicalChild(draw);
            AddVisualChild(draw);
            RenderObjectList.Insert(index, draw);
            ChildrenCount = RenderObjectList.Count;
        }
        /// <summary>
        /// Exposed methods, externally used to obtain the number of objects in the drawing layer container.
        /// </summary>
        /// <returns>Object number.</returns>
        public int GetMaxViewIndex()
        {
            // Returns the layer count, not the highest valid index.
            return ChildrenCount;
        }
        /// <summary>
        /// Gets a rendering layer for the specified number.
        /// </summary>
        /// <param name="index">The specified drawing layer number.</param>
        /// <returns>Objects of the specified drawing layer.</returns>
        public BaseLayer GetView(int index)
        {

            // ElementAtOrDefault yields null instead of throwing for an out-of-range index.
            Debug.Assert(RenderObjectList.Count > 0);
            return RenderObjectList.ElementAtOrDefault(index);
        }
        /// <summary>
        /// Removes a rendering layer for the specified number.
        /// </summary>
        /// <param name="draw">The specified drawing layer number.</param>
        /// <returns>Whether or not deletion was successful.</returns>
        public bool RemoveView(BaseLayer draw)
        {
            Debug.Assert(RenderObjectList.Count > 0);
            // Detaches the layer from the visual and logical trees before removing it. The return
            // value comes from List.Remove.
            RemoveVisualChild(draw);
            RemoveLogicalChild(draw);
            return RenderObjectList.Remove(draw);
        }
        /// <summary>
        /// Removes a rendering layer for the specified number.
        /// </summary>
        /// <param name="index">The specified drawing layer number.</param>
        /// <returns>Whether or not deletion was successful.</returns>
        public bool RemoveViewOfIndex(int index)
        {
            Debug.Assert(RenderObjectList.Count > 0);
            // Removes the list entry by position and returns false when index is not below Count.
            if (RenderObjectList.Count > index)
            {
                RenderObjectList.RemoveAt(index);
                return true;
            }
            return false;
        }
        // Issue a drawing command
        public void StartDraw()
        {
            // Sorts layers by type, then draws backgrounds, then annotations, then custom layers,
            // so each kind paints over the previous one. Unknown and null layers are not drawn.
            Debug.Assert(RenderObjectList.Count > 0);
            List<BaseLayer> annotLayers = new List<BaseLayer>();
            List<BaseLayer> customLayers = new List<BaseLayer>();
            List<BaseLayer> backgroundLayers = new List<BaseLayer>();

            foreach (BaseLayer view in RenderObjectList)
            {
                if (view != null)
                {
                    switch (view.CurrentType)
                    {
                        case LayerType.kUnknown:
                            break;
                        case LayerType.kAnnot:
                            annotLayers.Add(view);
                            break;
                        case LayerType.kCustomize:
                            customLayers.Add(view);
                            break;
                        case LayerType.kBackground:
                            backgroundLayers.Add(view);
                            break;
                        default:
                            break;
                    }
                }
            }
            foreach (BaseLayer view in backgroundLayers)
            {
                (view as BackgroundLayer).Draw(ActualHeight, ActualWidth);
            }
            foreach (BaseLayer view in annotLayers)
            {
                view.Draw();
            }
            // RenderTargetBitmap needs positive pixel sizes, and ActualWidth can be 0 before
            // layout, hence the minimum of 1. The snapshot taken at 96 DPI is handed to the
            // annotation layers for highlights.
            RenderTargetBitmap bmpscreen = new RenderTargetBitmap(Math.Max(1, (int)ActualWidth), Math.Max(1, (int)ActualHeight), 96d, 96d, PixelFormats.Pbgra32);
            bmpscreen.Render(this);
            foreach (BaseLayer view in RenderObjectList)
            {
                if (view.CurrentType == LayerType.kAnnot)
                {
                    (view as AnnotLayer).DrawHighlights(bmpscreen);
                }
            }
            foreach (BaseLayer view in customLayers)
            {
                view.Draw();
            }
        }

        /// <summary>
        /// Whether or not to display Form annotations.
        /// </summary>
        /// <param name="isShowForm">Whether or not to display form annotations.</param>
        public void SetIsShowForm(bool isShowForm)
        {
            // Forwards the flag to every annotation layer. No frame is queued, so the change shows
            // on the layers' next draw.
            foreach (BaseLayer view in RenderObjectList)
            {
                if (view != null)
                {
                    if (view.CurrentType == LayerType.kAnnot)
                    {
                        (view as AnnotLayer).SetIsShowForm(isShowForm);
                    }
                }
            }
        }

        /// <summary>
        /// Whether or not to display annotations.
        /// </summary>
        /// <param name="isShowAnnot">Whether or not to display annotations.</param>
        public void SetIsShowAnnot(bool isShowAnnot)
        {
            // Same forwarding as SetIsShowForm, for the annotation visibility flag.
            foreach (BaseLayer view in RenderObjectList)
            {
                if (view != null)
                {
                    if (view.CurrentType == LayerType.kAnnot)
                    {
                        (view as AnnotLayer).SetIsShowAnnot(isShowAnnot);
                    }
                }
            }
        }




        /// <summary>
        /// Each rotation refresh range value.
        /// </summary>
        private uint MouseWheelDistance => (uint)this.ViewportHeight / 10;

        // Before rolling.
        public event EventHandler<MouseWheelZoomArgs> MouseWheelZoomHandler;


        //IScrollInfo interface content
        public double ExtentWidth => ExtendSize.Width;

        public double ExtentHeight => ExtendSize.Height;

        /// <summary>
        /// The viewport is the element's own rendered size, so both viewport values are 0 until WPF
        /// has laid it out.
        /// </summary>
        public double ViewportWidth => ActualWidth;

        public double ViewportHeight => ActualHeight;

        /// <summary>
        /// Both offsets read ScrollPoint, which only the private setters change.
        /// </summary>
        public double HorizontalOffset => ScrollPoint.X;

        public double VerticalOffset => ScrollPoint.Y;

        /// <summary>
        /// Set by the hosting ScrollViewer; while it is null, the layout and offset changes notify
        /// nobody.
        /// </summary>
        public ScrollViewer ScrollOwner { get; set; }

        /// <summary>
        /// Acts only while the vertical scroll bar is visible, stepping a tenth of the viewport, so
        /// 90 pixels for a 900-pixel viewport.
        /// </summary>
        public void LineDown()
        {
            if (ScrollOwner?.ComputedVerticalScrollBarVisibility == Visibility.Visible)
            {
                this.SetVerticalOffset(this.VerticalOffset + this.ViewportHeight / 10);
                UpDataRenderFrame();
            }
        }

        /// <summary>
        /// Acts only while the horizontal scroll bar is visible, stepping a tenth of the viewport
        /// width.
        /// </summary>
        public void LineLeft()
        {
            if (ScrollOwner?.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
            {
                this.SetHorizontalOffset(this.HorizontalOffset - this.ViewportWidth / 10);
                UpDataRenderFrame();
            }
        }

        /// <summary>
        /// Mirror of LineLeft in the other direction.
        /// </summary>
        public void LineRight()
        {
            if (ScrollOwner?.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
            {
                this.SetHorizontalOffset(this.HorizontalOffset + this.ViewportWidth / 10);
                UpDataRenderFrame();
            }
        }

        /// <summary>
        /// Mirror of LineDown upwards.
        /// </summary>
        public void LineUp()
        {
            if (ScrollOwner?.ComputedVerticalScrollBarVisibility == Visibility.Visible)
            {
                this.SetVerticalOffset(this.VerticalOffset - this.ViewportHeight / 10);
                UpDataRenderFrame();
            }

        }

        /// <summary>
        /// Returns Rect.Empty without scrolling anything into view.
        /// </summary>
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            return Rect.Empty;
        }
        /// <summary>
        /// Mouse wheel event - scrolling down.
        /// </summary>
        public void MouseWheelDown()
        {
            // Handlers see the wheel direction first. If any handler sets IsZoom, the viewer does
            // not scroll.
            MouseWheelZoomArgs mouseWheelZoomArgs = new MouseWheelZoomArgs();
            mouseWheelZoomArgs.IsZoom = false;
            mouseWheelZoomArgs.WheelBehavior = MouseWheelZoomArgs.WheelBehaviors.Down;
            MouseWheelZoomHandler?.Invoke(this, mouseWheelZoomArgs);
            if (mouseWheelZoomArgs.IsZoom)
            {
                return;
            }
            // The step is the viewport height divided by 10 and truncated, so 90 for a height of
            // 905.
            this.SetVerticalOffset(this.VerticalOffset + MouseWheelDistance);
            UpDataRenderFrame();
        }

        /// <summary>
        /// Mouse wheel event - scrolling left.
        /// </summary>
        public void MouseWheelLeft()
        {
            // The horizontal step is also derived from the viewport height, and no handler is
            // consulted.
            this.SetHorizontalOffset(this.HorizontalOffset - MouseWheelDistance);
            UpDataRenderFrame();
        }

        /// <summary>
        /// The mouse wheel wins the scrolling right event.
        /// </summary>
        public void MouseWheelRight()
        {
            // Same step size as MouseWheelLeft, in the other direction.
            this.SetHorizontalOffset(this.HorizontalOffset + MouseWheelDistance);
            UpDataRenderFrame();
        }

        /// <summary>
        /// Mouse wheel event - scrolling up.
        /// </summary>
        public void MouseWheelUp()
        {
            // Same handler-first rule as MouseWheelDown, scrolling up when no handler claims a
            // zoom.
            MouseWheelZoomArgs mouseWheelZoomArgs = new MouseWheelZoomArgs();
            mouseWheelZoomArgs.IsZoom = false;
            mouseWheelZoomArgs.WheelBehavior = MouseWheelZoomArgs.WheelBehaviors.Up;
            MouseWheelZoomHandler?.Invoke(this, mouseWheelZoomArgs);
            if (mouseWheelZoomArgs.IsZoom)
            {
                return;
            }
            this.SetVerticalOffset(this.VerticalOffset - MouseWheelDistance);
            UpDataRenderFrame();

        }

        /// <summary>
        /// Page-wise scrolling requests from the ScrollViewer have no effect.
        /// </summary>
        public void PageDown()
        {
            return;
        }

        public void PageLeft()
        {
            return;
        }

        public void PageRight()
        {
            return;
        }

        public void PageUp()
        {
            return;
        }
        /// <summary>
        /// Sets the horizontal offset of the scroll bar.
        /// </summary>
        /// <param name="offset">Need to migrate the distance.</param>
        public void SetHorizontalOffset(double offset)
        {
            // The public setter clamps the offset and then queues a new render frame.
            SetHorizontalOffset(offset, true);
            UpDataRenderFrame();

        }
        /// <summary>
        /// Sets the vertical offset of the scrollbar.
        /// </summary>
        /// <param name="offset">Need to migrate the distance.</param>
        public void SetVerticalOffset(double offset)
        {
            // Vertical counterpart: clamp, then queue a new render frame.
            SetVerticalOffset(offset, true);
            UpDataRenderFrame();
        }
        /// <summary>
        /// Sets the horizontal offset of the scrollbar, and refreshes the visible page if necessary.
        /// </summary>
        /// <param name="offset">Horizontal offset of the scroll bar to be set.</param>
        /// <param name="repaint">Whether or not to refresh the page.</param>
        private void SetHorizontalOffset(double offset, bool repaint)
        {
            if (!this.CanHorizontallyScroll)
            {
                return;
            }
            // Clamped to extent minus viewport first, then to 0. With extent 1210 and viewport
            // 1000 the maximum is 210; narrower content gives a negative bound, which the Max step
            // turns into 0.
            offset = Math.Min(ExtendSize.Width - ViewportWidth, offset);
            offset = Math.Max(0, offset);
            // An unchanged offset skips the ScrollOwner notification.
            if (offset != ScrollPoint.X)
            {
                ScrollPoint = new Point(offset, ScrollPoint.Y);
                ScrollOwner?.InvalidateScrollInfo();
                if (repaint)
                {
                    if (this.ViewportWidth <= 0 || this.ViewportHeight <= 0)
                    {
                        return;
                    }
                    if (this.Visibility == Visibility.Hidden || this.Visibility == Visibility.Collapsed)
                    {
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Sets the vertical offset of the scrollbar, and refreshes the visible page if necessary.
        /// </summary>
        /// <param name="offset">The vertical offset of the set scroll bar.</param>
        /// <param name="repaint">Whether or not to refresh the page.</param>
        private void SetVerticalOffset(double offset, bool repaint)
        {
            if (!this.CanVerticallyScroll)
            {
                return;
            }
            // Same clamp on the vertical axis. Extent 5100 and viewport 900 allow offsets from 0
            // to 4200.
            offset = Math.Min(ExtendSize.Height - ViewportHeight, offset);
            offset = Math.Max(0, offset);
            // The ScrollViewer is notified only when the offset actually moves.
            if (offset != ScrollPoint.Y)
            {
                ScrollPoint = new Point(ScrollPoint.X, offset);
                ScrollOwner?.InvalidateScrollInfo();
                if (repaint)
                {
                    if (this.ViewportWidth <= 0 || this.ViewportHeight <= 0)
                    {
                        return;
                    }
                    if (this.Visibility == Visibility.Hidden || this.Visibility == Visibility.Collapsed)
                    {
                        return;
                    }
                }
            }

        }


        /// <summary>
        /// Serves as a context variable passed to the work processor delegate.
        /// </summary>
        private delegate void RenderProcessDelegate(RenderFrame frame);

    }
}
