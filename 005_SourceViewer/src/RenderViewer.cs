/*
 * Lays out, clips and paints the pages of a PDF document for a page viewer. CalcExtendPageSize
 * groups pages into VirtualElement rows by view mode, ArrangePage stacks those rows at the current
 * zoom, and AdjustAlign centres them horizontally; each step reads what the one before it set.
 * SetChildVisibleRange finds the rows under the visible rectangle and moves their page rectangles
 * into viewport coordinates. GetRenderTask turns those rows into render jobs, from which the paint
 * methods draw page bitmaps, borders, annotations, edit blocks and text selections. Fields such as
 * ArrangeShowIndex, CurrentRenderIndex and RenderPageStart/End carry state between these calls,
 * and InfoChanged reports view mode, zoom and page changes.
 */
using GalleFen.Import;
using GalleFen.PDFDocument;
using MiveVo.PdfViewer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MiveVo
{
    /// <summary>
    /// RenderViewer class manages the rendering process for each view.
    /// </summary>
    internal class RenderViewer
    {
        #region Core render methods

        /// <summary>
        /// Raised with a key/value pair naming what changed: "ViewMode", "Zoom", "RenderNum" or
        /// "PageNum". The value is the new mode or zoom, or a one-based page number. Every raise
        /// site checks for null first, so having no subscriber is allowed.
        /// </summary>
        public event EventHandler<KeyValuePair<string, Object>> InfoChanged = null;

        /// <summary>
        /// The document passed to the constructor. It is read for page count, page sizes and
        /// selected text, and it is never replaced afterwards.
        /// </summary>
        private GalleFen.PDFDocument.CPDFDocument Document;

        private ViewMode _ModeView;

        /// <summary>
        /// The setter raises "ViewMode" only when the value really changes. It does not rebuild the
        /// layout; CalcExtendPageSize must be called afterwards to regroup pages for the new mode.
        /// </summary>
        public ViewMode ModeView { 

            get
            {
                return _ModeView;
            }
            set
            {
                if (_ModeView != value)
                {
                    _ModeView = value;
                    if (InfoChanged != null)
                    {
                        InfoChanged(this, new KeyValuePair<string, Object>("ViewMode", _ModeView));
                    }
                }
            }
        }
        /// <summary>
        /// Gets or sets the fit mode.
        /// </summary>
        public FitMode ModeFit { get; set; }

        /// <summary>
        /// Gets or sets whether auto-crop is enabled.
        /// </summary>
        internal bool AutoCrop { get; set; } = false;

        /// <summary>
        /// Gets or sets the list of page indices to be auto-cropped.
        /// </summary>
        internal List<int> AutoCropPageList { get; set; } = new List<int>();


        /// <summary>
        /// Gets or sets the current index.
        /// </summary>
        public int CurrentIndex {  get; set; }

        /// <summary>
        /// Row index of the row holding the page with the largest visible area. GetRenderTask sets
        /// it, and GetVirtualElementIndexAtPos reads it in Single and Double modes to return the
        /// shown row directly.
        /// </summary>
        private int CurrentRenderIndex = 0;

        /// <summary>
        /// Row that non-continuous modes show. GetSingleModeOffset moves it as the user scrolls,
        /// and SetChildVisibleRange uses it when the visible rectangle spans more than one row.
        /// </summary>
        internal int ArrangeShowIndex = 0;

        private int _RenderPageIndex = -1;
        /// <summary>
        /// Gets or sets the index of the current render page.
        /// </summary>
        public int RenderPageIndex
        {

            get
            {
                return _RenderPageIndex;
            }
            private set
            {
                if (_RenderPageIndex != value)
                {
                    _RenderPageIndex = value;
                    if (InfoChanged != null)
                    {
                        // The payload is CurrentIndex + 1, the one-based index that GetRenderTask
                        // last chose, not the assigned value itself. The event fires only when the
                        // stored index changes.
                        InfoChanged(this, new KeyValuePair<string, Object>("RenderNum", CurrentIndex + 1));
                    }
                }
            }

        }

        private double _ZoomFactor;
        /// <summary>
        /// Gets or sets the zoom factor.
        /// </summary>
        public double ZoomFactor
        {
            get
            {
                return _ZoomFactor;
            }
            set
            {
                // The equality test uses the incoming value. Anything at or above 10 is stored as
                // 10, anything below 0.01 as 0.01, and everything else is rounded to two decimals.
                // For example, 12 gives 10 and 1.234 gives 1.23. "Zoom" then reports the stored
                // value.
                if (_ZoomFactor != value)
                {
                    if (value >= 10)
                    {
                        _ZoomFactor = 10;
                    }
                    else if (value < 0.01)
                    {
                        _ZoomFactor = 0.01;
                    }
                    else
                    {
                        _ZoomFactor = Math.Round(value, 2);
                    }
                    if (InfoChanged != null)
                    {
                        InfoChanged(this, new KeyValuePair<string, Object>("Zoom", _ZoomFactor));
                    }
                }
            }
        }
        /// <summary>
        /// padding between two pages
        /// </summary>
        public int RenderPadding { get; set; } = 0;

        /// <summary>
        /// Lowest and highest page index among the jobs last painted by PaintRenderElement.
        /// SetTextSelectRange computes selection data only for pages in this span.
        /// </summary>
        internal int RenderPageStart = 0;
        internal int RenderPageEnd = 0;
        /// <summary>
        /// Extra blank height that ArrangePage adds below the last row in non-continuous modes, so
        /// the last row can be scrolled to the top of the viewport.
        /// </summary>
        internal int AppendHeight = 0;

        /// <summary>
        /// Running total of row heights that ArrangePage builds up. It starts at RenderPadding and
        /// ends as the full scrollable height.
        /// </summary>
        internal long ExtendHeight = 0;

        /// <summary>
        /// List of virtual elements representing document pages.
        /// </summary>
        internal List<VirtualElement> VirtualElementList = new List<VirtualElement>();

        /// <summary>
        /// render start index while CaculateRange
        /// </summary>
        public int RenderStartIndex { get; private set; }
        /// <summary>
        /// render end index while CaculateRange
        /// </summary>
        public int RenderEndIndex { get; private set; }

        /// <summary>
        /// Gets the maximum item raw width.
        /// </summary>
        public int ItemMaxRawWidth
        {
            // Computed on each read by scanning every row, and truncated to int. An empty list
            // gives 0 rather than letting Max throw. The two getters that follow work the same
            // way.
            get
            {
                if (VirtualElementList.Count <= 0)
                {
                    return 0;
                }
                return (int)VirtualElementList.Max(x => x.RawPageSize.Width);
            }

        }
        /// <summary>
        /// Gets the maximum item raw height.
        /// </summary>
        public int ItemMaxRawHeight
        {
            get
            {
                if (VirtualElementList.Count <= 0)
                {
                    return 0;
                }
                return (int)VirtualElementList.Max(x => x.RawPageSize.Height);
            }
        }

        /// <summary>
        /// Gets the maximum count of items.
        /// </summary>
        public int ItemMaxCount
        {
            get
            {
                if (VirtualElementList.Count <= 0)
                {
                    return 0;
                }
                return VirtualElementList.Max(x => x.Count);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the items are aligned.
        /// </summary>
        public bool Aligned { get; private set; }

        /// <summary>
        /// Every PageElement in ascending page order, so the list position equals the page index.
        /// SetTextSelectRange, PaintTextSelectRange, PaintCompareRect and GetPageElement index it
        /// directly by page number.
        /// </summary>
        internal List<PageElement> PageElementList = new List<PageElement>();
        /// <summary>
        /// PaintPagesBreaks also takes this pen's brush for its dashed lines, so changing the
        /// colour here changes both the solid and the dashed borders.
        /// </summary>
        public Pen PageBorderPen = new Pen(new SolidColorBrush(Color.FromRgb(160, 162, 174)), 0.5);// Define the pen once, reused across frames

        #endregion

        #region Core conventions

        /// <summary>
        /// Returns true only when AutoCrop is on. In that case a null AutoCropPageList means every
        /// page may be cropped, and otherwise only the listed page indices may be.
        /// </summary>
        private bool IsAllowCrop(int pageIndex)
        {
            bool IsAllowCrop = false;
            if (AutoCrop)
            {
                if (AutoCropPageList == null || AutoCropPageList.Contains(pageIndex))
                {
                    IsAllowCrop = true;
                }
            }

            return IsAllowCrop;
        }

        /// <summary>
        /// Initializes a new instance of the RenderViewer class.
        /// </summary>
        /// <param name="OpenDoc">The document to be rendered.</param>
        public RenderViewer(GalleFen.PDFDocument.CPDFDocument OpenDoc) {
            Document = OpenDoc;
        }

        /// <summary>
        /// Calculates the extended size of the document pages based on the current view mode.
        /// </summary>
        public void CalcExtendPageSize()
        {
            // The layout is invalidated before it is rebuilt, and Aligned is reset so callers know
            // AdjustAlign must run again after the rows change.
            VirtualElementList.Clear();
            PageElementList.Clear();
            Aligned = false;

            List<VirtualElement> TempVirtualElementList = new List<VirtualElement>();
            List<PageElement> TempPageElementList=new List<PageElement>();
            // Book layout puts page 0 alone in the first row, then pairs pages (1,2), (3,4) and so
            // on, and puts a leftover last page alone. With 6 pages: showIndex = 5/2 = 2 and last
            // = 5%2 = 1, giving rows [0], [1,2], [3,4], [5]. With 5 pages: showIndex = 2 and last
            // = 0, giving [0], [1,2], [3,4].
            if (ModeView == ViewMode.Book || ModeView == ViewMode.BookContinuous)
            {
                int showIndex = (Document.PageCount - 1) / 2;
                int last = (Document.PageCount - 1) % 2;
                VirtualElement firstVE = new VirtualElement();
                firstVE.RenderIndex = 0;
                var firstPageElement=firstVE.AddElement(0, CPDFWrapper.GetPageSizeAtLoad(Document, 0, IsAllowCrop(0)));
                TempVirtualElementList.Add(firstVE);
                TempPageElementList.Add(firstPageElement);
                // i steps through the pair offsets; leftIndex = i + 1 skips the lone first page.
                // RenderIndex is i/2 + 1 because row 0 is already taken by page 0.
                for (int i = 0; i < showIndex * 2; i += 2)
                {
                    VirtualElement tt = new VirtualElement();
                    tt.RenderIndex = i / 2 + 1;
                    int leftIndex = i + 1;
                    var element1 = tt.AddElement(leftIndex,CPDFWrapper.GetPageSizeAtLoad(Document, leftIndex,IsAllowCrop(leftIndex)));
                    var element2 = tt.AddElement(leftIndex + 1, CPDFWrapper.GetPageSizeAtLoad(Document, leftIndex + 1, IsAllowCrop(leftIndex + 1)));
                    TempVirtualElementList.Add(tt);
                    foreach (var item in tt.Content)
                    {
                        TempPageElementList.Add(item);
                    }
                }

                // Adds a row for the last page when it has no partner. Its RenderIndex is
                // showIndex + 1, which follows the last paired row.
                if (last > 0)
                {
                    VirtualElement tt2 = new VirtualElement();
                    tt2.RenderIndex = showIndex + 1;
                    var element2 = tt2.AddElement(Document.PageCount - 1, CPDFWrapper.GetPageSizeAtLoad(Document, Document.PageCount-1, IsAllowCrop(Document.PageCount-1)));
                    TempVirtualElementList.Add(tt2);
                    foreach (var item in tt2.Content)
                    {
                        TempPageElementList.Add(item);
                    }
                }
            }
            else if (ModeView == ViewMode.Double || ModeView == ViewMode.DoubleContinuous)
            {
                // Double layout pairs from page 0: (0,1), (2,3), and so on, with a lone last page
                // when the count is odd. With 5 pages: showIndex = 2 and last = 1, giving rows
                // [0,1], [2,3], [4] with RenderIndex 0, 1, 2.
                int showIndex = Document.PageCount / 2;
                int last = Document.PageCount % 2;
                for (int i = 0; i < showIndex * 2; i += 2)
                {
                    VirtualElement tt = new VirtualElement();
                    tt.RenderIndex = (i / 2);
                    var element1 = tt.AddElement(i, CPDFWrapper.GetPageSizeAtLoad(Document, i, IsAllowCrop(i)));
                    var element2 = tt.AddElement(i + 1, CPDFWrapper.GetPageSizeAtLoad(Document, i + 1, IsAllowCrop(i + 1)));
                    TempVirtualElementList.Add(tt);
                    foreach (var item in tt.Content)
                    {
                        TempPageElementList.Add(item);
                    }
                }
                if (last > 0)
                {
                    VirtualElement tt = new VirtualElement();
                    tt.RenderIndex = (showIndex);
                    var element = tt.AddElement(Document.PageCount - 1, CPDFWrapper.GetPageSizeAtLoad(Document, Document.PageCount - 1, IsAllowCrop(Document.PageCount - 1)));
                    TempVirtualElementList.Add(tt);
                    foreach (var item in tt.Content)
                    {
                        TempPageElementList.Add(item);
                    }
                }
            }else if (ModeView == ViewMode.Single || ModeView == ViewMode.SingleContinuous)
            {
                // Single layout gives each page its own row, so the row index equals the page
                // index.
                for (int i = 0; i < Document.PageCount; i++)
                {
                    VirtualElement tt = new VirtualElement();
                    tt.RenderIndex = i;
                    var element = tt.AddElement(i, CPDFWrapper.GetPageSizeAtLoad(Document,i, IsAllowCrop(i)));
                    TempVirtualElementList.Add(tt);
                    TempPageElementList.Add(element);
                }
            }

            // In every mode, pages are added in ascending order with none skipped. This is what
            // lets PageElementList be indexed by page number. A view mode outside the six handled
            // leaves both lists empty.
            VirtualElementList = TempVirtualElementList;
            PageElementList= TempPageElementList;   
        }

        /// <summary>
        /// Arranges the pages based on the viewport height.
        /// </summary>
        /// <param name="ViewportHeight">The height of the viewport.</param>
        /// <returns>The size of the arranged pages.</returns>
        public Size ArrangePage(double ViewportHeight)
        {
            Size newsize = new Size(0, 0);
            // The layout starts one padding below the top, and each row's ShowHeight includes one
            // padding beneath it. The rows are therefore separated, and also bracketed, by
            // RenderPadding.
            ExtendHeight = RenderPadding;
            int MaxWidth = 0;
            if (VirtualElementList.Count > 0)
            {
                foreach (var tt in VirtualElementList)
                {
                    // Row size is its raw size times zoom plus padding. Height gets one padding;
                    // width gets one padding between each pair of pages. For example, raw height
                    // 800, zoom 1.5 and padding 10 give ShowHeight 1210; with RenderPadding 10 the
                    // tops run 10, 1220, 2430.
                    tt.ShowHeight = (int)(tt.RawPageSize.Height * ZoomFactor + RenderPadding);
                    tt.ShowWidth = (int)(tt.RawPageSize.Width * ZoomFactor + (tt.Count - 1) * RenderPadding);
                    tt.Top = ExtendHeight;
                    ExtendHeight += tt.ShowHeight;
                    MaxWidth = Math.Max(MaxWidth, tt.ShowWidth);
                }
                // In the page-at-a-time modes, when the last row is shorter than the viewport, the
                // gap is appended so that row can still sit at the top. For example, a viewport of
                // 900 and a last ShowHeight of 610 give AppendHeight 290. In continuous modes
                // AppendHeight keeps its previous value but is not added.
                if (ModeView == ViewMode.Single || ModeView == ViewMode.Double || ModeView == ViewMode.Book)
                {
                    AppendHeight = VirtualElementList[VirtualElementList.Count - 1].ShowHeight < ViewportHeight ? ((int)ViewportHeight - VirtualElementList[VirtualElementList.Count - 1].ShowHeight) : 0;
                    ExtendHeight += AppendHeight;
                }

                newsize.Width = MaxWidth;
                newsize.Height = ExtendHeight ;
            }
            // Only the returned size goes through Helpers.GetDpiUnrelatedSize. Tops, heights and
            // ExtendHeight stay in the units used internally.
            return Helpers.GetDpiUnrelatedSize(newsize);
        }

        /// <summary>
        /// Adjusts the alignment of VirtualElementList based on the provided viewport width.
        /// </summary>
        /// <param name="ViewportWidth">The width of the viewport.</param>
        public void AdjustAlign(int ViewportWidth)
        {
            // A zero or negative viewport width leaves the rows untouched and Aligned unchanged.
            // An empty list does the same.
            if (VirtualElementList.Count > 0)
            {
                if (ViewportWidth <= 0)
                {
                    return;
                }
                int MaxWidth =(int) VirtualElementList.Max(x => x.RawPageSize.Width);
                // OffsetX centres the widest row in the viewport and is clamped at 0 when that row
                // is wider. For example, viewport 1000, widest raw width 600 and zoom 1 give
                // OffsetX 200. A row of raw width 400 then gets Left = (600-400)/2 + 200 = 300.
                double OffsetX = (ViewportWidth - MaxWidth * ZoomFactor) / 2.0;
                OffsetX = OffsetX < 0 ? 0 : OffsetX;
               
                foreach (var tt in VirtualElementList)
                {
                    tt.Left = (int)((MaxWidth * ZoomFactor - tt.RawPageSize.Width * ZoomFactor) / 2) + (int)OffsetX;
                    // Left is set before ArrangePagePosition runs, which receives the padding and
                    // zoom to place the row's pages. The padding terms in ShowWidth are not part
                    // of this centring.
                    tt.ArrangePagePosition(RenderPadding, ZoomFactor);
                }
                Aligned = true;
            }
        }

        /// <summary>
        /// Gets the virtual element range based on the specified position and view dimensions.
        /// </summary>
        /// <param name="NextHorizontalOffset">The horizontal offset for the next operation.</param>
        /// <param name="NextVerticalOffset">The vertical offset for the next operation.</param>
        /// <param name="ViewWidht">The width of the view.</param>
        /// <param name="ViewHeight">The height of the view.</param>
        /// <returns>A key-value pair representing the start and end indices of the virtual element range.</returns>
        private KeyValuePair<int, int> GetVirtualElement(int NextHorizontalOffset, long NextVerticalOffset, int ViewWidht, int ViewHeight)
        {
            // Finds the first and last rows that overlap the vertical band from NextVerticalOffset
            // to NextVerticalOffset + ViewHeight. The result is (start, end), with -1 where
            // nothing matched. Only the vertical values take part.
            int start = -1, end = -1;
            double top = 0;
            double end_bottom = 0;

            for (int i = 0; i < VirtualElementList.Count; i++)
            {
                // start is the first row whose half-open span [top, top + ShowHeight) contains the
                // offset. Here top is summed from 0, while end_bottom below is taken from the
                // row's stored Top.
                if (NextVerticalOffset >= top && NextVerticalOffset < top + VirtualElementList[i].ShowHeight)
                {
                    start = i;
                    end_bottom = VirtualElementList[i].ShowHeight + VirtualElementList[i].Top;
                    break;
                }
                top += VirtualElementList[i].ShowHeight;
            }
            // The offset now marks the bottom edge of the view. The loop looks for the row whose
            // span (end_bottom, end_bottom + ShowHeight] contains it. For example, with rows of
            // height 500 at tops 0, 500, 1000, offset 700 and view 600: start = 1, end_bottom =
            // 1000, bottom = 1300, so end = 2.
            NextVerticalOffset += ViewHeight;
            end = start;
            bool mustneedend = false;
            for (int i = start + 1; i < VirtualElementList.Count; i++)
            {
                if (NextVerticalOffset > end_bottom && NextVerticalOffset <= end_bottom + VirtualElementList[i].ShowHeight)
                {
                    end = i;
                    mustneedend = true;
                    break;
                }
                end_bottom = VirtualElementList[i].ShowHeight + VirtualElementList[i].Top;
            }
            // When the bottom edge falls past every row without matching one, end becomes the last
            // row. If the bottom edge lands exactly on a row's bottom, end stays at start. If
            // start is -1, the scan begins at row 0 with end_bottom = 0.
            if (end_bottom <= NextVerticalOffset && !mustneedend)
            {
                end = VirtualElementList.Count - 1;
                end = end < 0 ? start : end;
            }
            return new KeyValuePair<int, int>(start, end);

        }

        /// <summary>
        /// PageViewer's Head Control
        /// </summary>
        /// <param name="VisibleRect">Represents the visible rectangle.</param>
        /// <param name="pageViewer">Represents the page viewer.</param>
        /// <returns>Returns a KeyValuePair object containing the visible sets.</returns>
        public KeyValuePair<int, int> SetChildVisibleRange(Rect VisibleRect, PdfViewer.PagesViewer pageViewer)
        {
            // Works out which rows are visible, places each visible page's paint rectangles in
            // viewport coordinates, and centres short content. The returned range is what
            // GetRenderTask consumes.
            KeyValuePair<int, int> temp = GetVirtualElement((int)VisibleRect.Left, (int)VisibleRect.Top, (int)VisibleRect.Width, (int)VisibleRect.Height);
            // When the top of the view is below every row but a bottom row was still found, the
            // range collapses onto that end row. When both ends are -1, the method returns before
            // touching any page.
            if (temp.Key == -1) {
                temp = new KeyValuePair<int, int>(temp.Value, temp.Value);
            }
            if (temp.Key == -1 || temp.Value == -1)
            {
                return temp;
            }
            bool centerRect = false;
            double centerTop = 0;
            // Page-at-a-time modes show only one row. If the view spans two rows, the row chosen
            // by GetSingleModeOffset is used instead. A row shorter than the viewport has the
            // visible rectangle moved to its Top and is centred vertically further down.
            if (ModeView == ViewMode.Single || ModeView == ViewMode.Double || ModeView == ViewMode.Book)
            {
                if (temp.Key != -1 && temp.Value != -1)
                {
                    if (temp.Key != temp.Value)
                    {

                        temp = new KeyValuePair<int, int>(ArrangeShowIndex, ArrangeShowIndex);
                    }
                    VirtualElement tt = VirtualElementList[temp.Key];
                    if (tt.ShowHeight < VisibleRect.Height)
                    {
                        centerRect = true;
                        VisibleRect = new Rect(VisibleRect.Left, tt.Top, VisibleRect.Width, VisibleRect.Height);
                    }
                }
            }
            // In continuous modes, centerTop is half of the empty height left when the visible
            // rows together are shorter than the view. For example, a viewport of 1000 and one row
            // of 600 give centerTop 200. The variable datawidth holds that summed height.
            if (ModeView == ViewMode.SingleContinuous || ModeView == ViewMode.DoubleContinuous || ModeView == ViewMode.BookContinuous)
            {
                double datawidth = 0;
                for (int i = temp.Key; i <= temp.Value && i > -1; i++)
                {
                    VirtualElement tt = VirtualElementList[i];
                    datawidth += tt.ShowHeight;
                }
                if (datawidth < VisibleRect.Height)
                {
                    // In the center of the display
                    centerTop = (int)((VisibleRect.Height - datawidth) / 2.0);
                }
            }
            // A document with a single short row is centred in every mode, continuous ones
            // included.
            if(VirtualElementList.Count == 1 && VirtualElementList[0].ShowHeight < VisibleRect.Height)
            {
                centerRect = true;
            }
            for (int i = temp.Key; i <= temp.Value && i > -1; i++)
            {
                VirtualElement tt = VirtualElementList[i];

                // The row first sets its pages' render tasks against the visible rectangle. The
                // loop then shifts those rectangles from document space to viewport space by
                // subtracting the view's left and top.
                tt.SetChildVisibleRange(ZoomFactor, VisibleRect, pageViewer);

                for (int j = 0; j < tt.Count; j++)
                {
                    PageElement pd = tt.GetElementAt(j);
                    if (pd != null && pd.RenderTask != null)
                    {
                        pd.RenderTask.PaintRange.X -= (int)VisibleRect.Left;
                        pd.RenderTask.PaintRange.Y -= (int)VisibleRect.Top;
                        pd.RenderTask.PaintRange.Y += centerTop;
                        pd.RenderTask.OutBorder.Y += centerTop;
                        pd.RenderTask.PaintBorder.Y += centerTop;
                       
                        // Centring replaces, rather than adds to, the shifted Y. For example, a
                        // viewport of 900 and a ShowHeight of 610 give PaintRange.Y =
                        // PaintBorder.Y = 145, and OutBorder.Y = 144 so the outer border sits one
                        // unit above the page.
                        if (centerRect)
                        {
                            pd.RenderTask.PaintRange.Y = (int)((VisibleRect.Height - tt.ShowHeight) / 2.0);
                            pd.RenderTask.PaintBorder.Y = (int)((VisibleRect.Height - tt.ShowHeight) / 2.0);
                            pd.RenderTask.OutBorder.Y = (int)((VisibleRect.Height - tt.ShowHeight) / 2.0) - 1;
                        }
                    }
                }
            }

            return temp;
        }

        /// <summary>
        /// Gets the render task based on the specified paint range.
        /// </summary>
        /// <param name="PaintRange">The paint range.</param>
        /// <returns>A list of render job items.</returns>
        public List<RenderJobItem> GetRenderTask(KeyValuePair<int, int> PaintRange)
        {
            // Builds one RenderJobItem per row in the range, holding a RangeRect for each page
            // with a non-empty visible area. It also picks the page with the largest visible area
            // and stores it in CurrentIndex, and its row in CurrentRenderIndex.
            int CurrentPage = -1;
            double CurrentHighValue = 0;
            List<RenderJobItem> RenderTaskList = new List<RenderJobItem>();
            for (int i = PaintRange.Key; i <= PaintRange.Value && i > -1; i++)
            {
                VirtualElement tt = VirtualElementList[i];
                RenderJobItem rdi = new RenderJobItem();
                rdi.RenderIndex = i;
                rdi.RenderTaskList = new List<RangeRect>();
                for (int j = 0; j < tt.Count; j++)
                {
                    double haveShowSize = 0;
                    int pageindex = -1;
                    PageElement pe = tt.GetElementAt(j);
                    // A page counts only when it has a render task whose RectRange has positive
                    // area, so pages clipped to nothing produce no job entry.
                    if (pe != null && pe.RenderTask != null && (pe.RenderTask.RectRange.Width * pe.RenderTask.RectRange.Height) > 0)
                    {
                        RangeRect raddModel = new RangeRect(pe.RenderTask);
                        raddModel.PageIndex = pe.PageIndex;
                        rdi.RenderTaskList.Add(raddModel);
                        haveShowSize = raddModel.RectRange.Width * raddModel.RectRange.Height;
                        pageindex = pe.PageIndex;
                    }
                    // The strict greater-than means that when two pages show the same area, the
                    // first one found wins.
                    if (haveShowSize > CurrentHighValue)
                    {
                        CurrentHighValue = haveShowSize;
                        CurrentPage = pageindex;
                        CurrentRenderIndex = tt.RenderIndex;
                    }
                }
                // Rows where no page had visible area are left out, so every returned job has at
                // least one RangeRect. PaintRenderElement relies on this when it takes Min and Max
                // over each job's list.
                if (rdi.RenderTaskList.Count > 0)
                {
                    RenderTaskList.Add(rdi);
                }
            }
            // When no page is visible, CurrentIndex keeps its old value instead of becoming -1.
            if (CurrentPage != -1)
            {
                CurrentIndex = CurrentPage;
            }
            return RenderTaskList;
        }

        /// <summary>
        /// Paints the rendered elements on the provided drawing context.
        /// </summary>
        /// <param name="dc">The drawing context.</param>
        /// <param name="RenderJobList">The list of render jobs.</param>
        public void PaintRenderElement(DrawingContext dc, List<RenderJobItem> RenderJobList)
        {
            int CurrentPage = -1;
            double CurrentHighValue = 0;
            // The row span and page span of the jobs are recorded for ConvertViewPointToPage and
            // SetTextSelectRange. The first page is the lowest index in the first row, and the
            // last page is the highest index in the last row. An empty job list leaves the
            // previous values.
            if (RenderJobList.Count > 0)
            {
                RenderStartIndex = RenderJobList.Min(x => x.RenderIndex);
                RenderEndIndex = RenderJobList.Max(x => x.RenderIndex);
                RenderPageStart = RenderJobList.Where(x => x.RenderIndex == RenderStartIndex).Select(x => x.RenderTaskList).First().Min(x => x.PageIndex);
                RenderPageEnd = RenderJobList.Where(x => x.RenderIndex == RenderEndIndex).Select(x => x.RenderTaskList).First().Max(x => x.PageIndex); ;
            }

            List<Rect> drawOutBorderList = new List<Rect>();

            foreach (var tt in RenderJobList)
            {
                double bClientHeigt = 0;
                int pageindex = -1;
                for (int i = 0; i < tt.RenderTaskList.Count; i++)
                {
                    var taskelement = tt.RenderTaskList[i];
                    // Raw pixel data is turned into a bitmap only once per RangeRect. ImageData is
                    // then cleared, so later paints reuse Content without copying again.
                    if (taskelement.ImageData != null && taskelement.Content == null)
                    {
                        WriteableBitmap wb = new WriteableBitmap(
                               (int)taskelement.RectRange.Width,
                               (int)taskelement.RectRange.Height, 96, 96,
                               PixelFormats.Bgra32, null);
                        // The pixels are read as 32-bit BGRA at 96 DPI, covering the full
                        // RectRange size. The stride comes from the new bitmap's back buffer.
                        wb.WritePixels(new Int32Rect(0, 0, (int)taskelement.RectRange.Width, (int)taskelement.RectRange.Height), taskelement.ImageData, wb.BackBufferStride, 0);

                        taskelement.Content = wb;
                        taskelement.ImageData = null;
                    }
                    if (taskelement.Content != null)
                    {
                        dc.DrawImage(taskelement.Content, Helpers.GetDpiUnrelatedRect(taskelement.PaintRange));
                        // With padding, each page gets its own thin solid border. Without padding,
                        // pages touch, so their borders are collected and handed to
                        // PaintPagesBreaks to draw shared dashed lines.
                        if (RenderPadding > 0)
                        {
                            dc.DrawRectangle(null, PageBorderPen, Helpers.GetDpiUnrelatedRect(taskelement.OutBorder));
                        }
                        else
                        {
                            drawOutBorderList.Add(taskelement.PaintBorder);
                        }
                        // bClientHeigt sums the drawn pixel area of a whole job, while pageindex
                        // keeps the first drawn page in it. In a two-page row the spread is
                        // therefore compared as a unit and reported by its first page.
                        bClientHeigt += (taskelement.RectRange.Width * taskelement.RectRange.Height);
                        pageindex = pageindex == -1 ? taskelement.PageIndex : pageindex;
                    }
                }
                if (bClientHeigt > CurrentHighValue)
                {
                    CurrentHighValue = bClientHeigt;
                    CurrentPage = pageindex;
                }
            }
            PaintPagesBreaks(dc, drawOutBorderList);
            // The row with the largest drawn area decides the page number. RenderPageIndex raises
            // "RenderNum" only on change, but "PageNum" is raised on every paint that finds a
            // drawn page.
            if (CurrentPage != -1)
            {
                RenderPageIndex = CurrentPage;
                if (InfoChanged != null)
                {
                    InfoChanged(this, new KeyValuePair<string, Object>("PageNum", RenderPageIndex + 1));
                }
            }
        }


        /// <summary>
        /// Renders the elements on the specified drawing context.
        /// </summary>
        /// <param name="dc">The DrawingContext to render the elements on.</param>
        /// <param name="RenderJobList">The list of render jobs.</param>
        public void RenderElement(DrawingContext dc, List<RenderJobItem> RenderJobList)
        {
            // Draws the same bitmaps and borders as PaintRenderElement. It uses the rectangles as
            // stored, without Helpers.GetDpiUnrelatedRect, and leaves the render ranges, page
            // indices and events untouched.
            List<Rect> drawOutBorderList = new List<Rect>();

            foreach (var tt in RenderJobList)
            {
                double bClientHeigt = 0;
                int pageindex = -1;
                for (int i = 0; i < tt.RenderTaskList.Count; i++)
                {
                    var taskelement = tt.RenderTaskList[i];
                    if (taskelement.ImageData != null && taskelement.Content == null)
                    {
                        WriteableBitmap wb = new WriteableBitmap(
                               (int)taskelement.RectRange.Width,
                               (int)taskelement.RectRange.Height, 96, 96,
                               PixelFormats.Bgra32, null);
                        wb.WritePixels(new Int32Rect(0, 0, (int)taskelement.RectRange.Width, (int)taskelement.RectRange.Height), taskelement.ImageData, wb.BackBufferStride, 0);

                        taskelement.Content = wb;
                        taskelement.ImageData = null;
                    }
                    if (taskelement.Content != null)
                    {
                        dc.DrawImage(taskelement.Content, taskelement.PaintRange);
                        if (RenderPadding > 0)
                        {
                            dc.DrawRectangle(null, PageBorderPen, taskelement.OutBorder);
                        }
                        else
                        {
                            drawOutBorderList.Add(taskelement.PaintBorder);
                        }
                        bClientHeigt += (taskelement.RectRange.Width * taskelement.RectRange.Height);
                        pageindex = pageindex == -1 ? taskelement.PageIndex : pageindex;
                    }
                }
            }
            PaintPagesBreaks(dc, drawOutBorderList);
        }
        /// <summary>
        /// Renders the annotation elements on the specified drawing context.
        /// </summary>
        /// <param name="viewer">The PagesViewer instance.</param>
        /// <param name="dc">The DrawingContext to render the annotation elements on.</param>
        /// <param name="renderJobList">The list of render jobs.</param>
        internal void RenderAnnot(PagesViewer viewer, DrawingContext dc, List<RenderJobItem> renderJobList)
        {
            // Draws each annotation visual of the jobs into dc as an image at its PaintRect. Links
            // are skipped when the viewer hides them, and text highlight annotations are always
            // skipped here.
            foreach (var tt in renderJobList)
            {
                for (int i = 0; i < tt.RenderTaskList.Count; i++)
                {
                    foreach (var item in tt.RenderTaskList[i].AnnotVisualList)
                    {
                        if (item is LinkAnnotView && viewer.ShowLink == false)
                        {
                            continue;
                        }
                        if (item is TextHightlightAnnot) continue;
                        // For an active annotation other than free text, the visual is drawn in
                        // its inactive state first, and that drawing is what goes into dc. It is
                        // then marked active and redrawn, so the visual itself keeps its active
                        // appearance.
                        if (item.StatueActive == ActiveStatue.Actived)
                        {
                            if (!(item is FreeTextAnnot))
                            {
                                item.StatueActive = ActiveStatue.NoActive;
                            }
                            item.OpenDraw();
                            item.Draw();
                            item.CloseDraw();
                            item.StatueActive = ActiveStatue.Actived;

                            if (item.Drawing != null)
                            {
                                DrawingImage drawingImage = new DrawingImage(item.Drawing);
                                dc.DrawImage(drawingImage, item.PaintRect);

                                item.OpenDraw();
                                item.Draw();
                                item.CloseDraw();
                            }
                        }
                        else
                        {
                            // Inactive annotations are drawn once. When the draw produces no
                            // Drawing, nothing is placed in dc.
                            item.OpenDraw();
                            item.Draw();
                            item.CloseDraw();
                            if (item.Drawing != null)
                            {
                                DrawingImage drawingImage = new DrawingImage(item.Drawing);
                                dc.DrawImage(drawingImage, item.PaintRect);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Paints the page breaks on the drawing context.
        /// </summary>
        /// <param name="dc">The drawing context.</param>
        /// <param name="drawOutBorderList">The list of rectangles representing the out borders.</param>
        public void PaintPagesBreaks(DrawingContext dc, List<Rect> drawOutBorderList)
        {
            // Runs only when pages touch (RenderPadding 0). Wherever edges of two different pages
            // lie on the same line and overlap, the shared part is drawn as one dashed line.
            if(drawOutBorderList.Count > 0 && RenderPadding == 0)
            {
                List<Tuple<System.Windows.Point, System.Windows.Point, int>> lineList = new List<Tuple<System.Windows.Point, System.Windows.Point, int>>();
                // overlap border line
                List<Tuple<System.Windows.Point,Point>> effectiveBorderpoints = new List<Tuple<System.Windows.Point, Point>>();
                int page_index = 0;
                // Each rectangle becomes four edges tagged with its position in the list. The tag
                // keeps a page's edges from being matched against each other.
                foreach (var rect in drawOutBorderList)
                {
                    lineList.Add(new Tuple<System.Windows.Point, System.Windows.Point, int>(rect.TopLeft, rect.TopRight, page_index));
                    lineList.Add(new Tuple<System.Windows.Point, System.Windows.Point, int>(rect.TopLeft, rect.BottomLeft, page_index));
                    lineList.Add(new Tuple<System.Windows.Point, System.Windows.Point, int>(rect.BottomLeft, rect.BottomRight, page_index));
                    lineList.Add(new Tuple<System.Windows.Point, System.Windows.Point, int>(rect.BottomRight, rect.TopRight, page_index));
                    page_index++;
                }
                // The head edge is compared with every remaining edge and then removed, so each
                // pair of edges is compared once.
                while (lineList.Count > 0)
                {
                    var first = lineList[0];
                    foreach (var line in lineList)
                    {
                        if (first.Item3 != line.Item3)
                        {
                            // Both edges are reduced to unit direction vectors. When they differ,
                            // the second is flipped, so after this step equality means the edges
                            // are parallel whichever way they run.
                            var vect1 = first.Item1 - first.Item2;
                            var vect2 = line.Item1 - line.Item2;

                            vect1.Normalize();
                            vect2.Normalize();
                            if (vect1 != vect2)
                            {
                                vect2.Negate();
                            }
                          
                            if (vect1 == vect2)
                            {
                                // For vertical edges on the same X, edges that only touch at an
                                // endpoint or do not overlap are skipped. The shared segment runs
                                // from the smaller of the two maxima down to the larger of the two
                                // minima.
                                if (vect1.X == 0)
                                {

                                    if (first.Item1.X == line.Item1.X)
                                    {
                                        if (Math.Max(first.Item1.Y, first.Item2.Y) <= Math.Min(line.Item1.Y, line.Item2.Y))
                                        {
                                            continue;
                                        }
                                        if (Math.Min(first.Item1.Y, first.Item2.Y) >= Math.Max(line.Item1.Y, line.Item2.Y))
                                        {
                                            continue;
                                        }
                                        // For example, a left page's right edge spanning Y 0..800
                                        // and a right page's left edge spanning Y 100..700, both
                                        // at X 500, give a dashed line from (500, 700) to (500,
                                        // 100).
                                        double x1 = Math.Max(Math.Min(first.Item1.X, first.Item2.X), Math.Min(line.Item1.X, line.Item2.X));
                                        double y1 = Math.Min(Math.Max(first.Item1.Y, first.Item2.Y), Math.Max(line.Item1.Y, line.Item2.Y)); ;
                                        double x2 = Math.Min(Math.Max(first.Item1.X, first.Item2.X), Math.Max(line.Item1.X, line.Item2.X));
                                        double y2 = Math.Max(Math.Min(first.Item1.Y, first.Item2.Y), Math.Min(line.Item1.Y, line.Item2.Y));
                                        effectiveBorderpoints.Add(new Tuple<Point, Point>(new Point(x1, y1), new Point(x2, y2)));
                                    }
                                }
                                if (vect1.Y == 0)
                                {
                                    if (first.Item1.Y == line.Item1.Y)
                                    {
                                        {
                                            // Horizontal edges lying at Y 0 are never joined, even
                                            // when two pages share that line. Otherwise the
                                            // overlap test matches the vertical case with X and Y
                                            // swapped.
                                            if(first.Item1.Y > 0)
                                            {
                                                if (Math.Max(first.Item1.X, first.Item2.X) <= Math.Min(line.Item1.X, line.Item2.X))
                                                {
                                                    continue;
                                                }
                                                if (Math.Min(first.Item1.X, first.Item2.X) >= Math.Max(line.Item1.X, line.Item2.X))
                                                {
                                                    continue;
                                                }
                                                double x1 = Math.Max(Math.Min(first.Item1.X, first.Item2.X), Math.Min(line.Item1.X, line.Item2.X));
                                                double y1 = Math.Min(Math.Max(first.Item1.Y, first.Item2.Y), Math.Max(line.Item1.Y, line.Item2.Y));
                                                double x2 = Math.Min(Math.Max(first.Item1.X, first.Item2.X), Math.Max(line.Item1.X, line.Item2.X));
                                                double y2 = Math.Max(Math.Min(first.Item1.Y, first.Item2.Y), Math.Min(line.Item1.Y, line.Item2.Y));
                                                effectiveBorderpoints.Add(new Tuple<Point, Point>(new Point(x1, y1), new Point(x2, y2)));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The pen is one unit wide, uses PageBorderPen's brush and alternates 5 units
                    // of dash with 5 of gap. Line ends go through Helpers.GetDpiUnrelatedPoint
                    // like the other painted shapes.
                    lineList.RemoveAt(0);
                }

                Pen penBorder = new Pen(PageBorderPen.Brush, 1);
                DashStyle dashStyle = new DashStyle();
                dashStyle.Dashes.Add(5);
                dashStyle.Dashes.Add(5);
                penBorder.DashStyle = dashStyle;
                foreach (var linePoint in effectiveBorderpoints)
                {
                    dc.DrawLine(penBorder, Helpers.GetDpiUnrelatedPoint(linePoint.Item1), Helpers.GetDpiUnrelatedPoint(linePoint.Item2));
                }
            }
        }

        /// <summary>
        /// Builds render annotations.
        /// </summary>
        /// <param name="Viewer">The PagesViewer instance.</param>
        /// <param name="RenderJobList">The list of render jobs.</param>
        /// <param name="activeAnnotList">The list of active annotation elements.</param>
        /// <param name="rebuildAnnot">Flag indicating whether to rebuild annotations.</param>
        /// <returns>A list of annotation elements.</returns>
        internal List<VisualElement> BuildRenderAnnot(PagesViewer Viewer, List<RenderJobItem> RenderJobList, ref List<VisualElement> activeAnnotList ,bool rebuildAnnot = false)
        {
            // Attaches an annotation visual to every annotation core in the jobs and returns the
            // visuals to paint. Visuals the viewer already holds are reused and new ones are
            // created only when needed. Entries in activeAnnotList are swapped in place for the
            // live visuals.
            List<VisualElement> ret = new List<VisualElement>();
            if (rebuildAnnot)
            {
                // A rebuild first removes every annotation visual from the viewer; widget views
                // get RemoveClean before removal. The loop walks a copy of AnnotControlList, so it
                // does not depend on that list staying unchanged while visuals are removed.
                foreach (var item in Viewer.AnnotControlList.ToArray())
                {
                    if (item is AnnotEvent.WidgetView)
                    {
                        item.RemoveClean();
                    }
                    Viewer.RemoveVisual(item);
                }
            }
            foreach (var tt in RenderJobList)
            {
                for (int i = 0; i < tt.RenderTaskList.Count; i++)
                {
                    var taskelement = tt.RenderTaskList[i];
                    // Each RangeRect's visual list is rebuilt from scratch on every call, so it
                    // holds only annotations from this pass.
                    taskelement.AnnotVisualList.Clear();

                    foreach (var AnnotCore in taskelement.AnnotCoreList)
                    {

                        // A visual is matched to a core by the pair of annotation index and page
                        // index. When a rebuild has emptied the viewer's list, every annotation
                        // gets a fresh visual.
                        var ve = Viewer.AnnotControlList.Where(x => x.AnnotIndex == AnnotCore.AnnotIndex && x.PageIndex == AnnotCore.PageIndex).FirstOrDefault();
                        if (ve == null)
                        {
                            // VisualElement.Create may return null; such a core is then skipped
                            // entirely for this pass.
                            ve = VisualElement.Create(AnnotCore.Annot, AnnotCore.AnnotIndex);
                            if (ve != null)
                            {
                                ve.ClientRect = AnnotCore.ClientRect;
                                ve.RawData = AnnotCore;
                                ve.PaintRect = AnnotCore.PaintRect;
                                ve.AnnotCore = AnnotCore.Annot;
                                ve.AnnotIndex = AnnotCore.AnnotIndex;
                                // A newly created visual that matches an entry in the active list
                                // is marked active and takes that entry's place, so the active
                                // list keeps pointing at the visual actually shown. A link view
                                // also receives the viewer as CurrentPageView.
                                if (activeAnnotList != null && activeAnnotList.Count > 0)
                                {
                                    var ave = activeAnnotList.Where(x => x.PageIndex == AnnotCore.PageIndex && x.AnnotIndex == AnnotCore.AnnotIndex).FirstOrDefault();
                                    if (ave != null)
                                    {
                                        ve.StatueActive = ActiveStatue.Actived;
                                        if (ve is LinkAnnotView)
                                        {
                                            (ve as LinkAnnotView).CurrentPageView = Viewer;
                                        }
                                        activeAnnotList[activeAnnotList.IndexOf(ave)] = ve;
                                        Viewer.InvokeAnnotActiveHandler(null, false);
                                    }
                                }
                               
                            }
                        }
                        if (ve != null)
                        {
                            // AnnotChanged pushes a changed core and index onto a reused visual
                            // once and then clears the flag. Geometry, rotation and zoom below are
                            // refreshed on every pass.
                            if (AnnotCore.AnnotChanged)
                            {
                                ve.AnnotCore = AnnotCore.Annot;
                                ve.AnnotIndex = AnnotCore.AnnotIndex;
                                AnnotCore.AnnotChanged = false;
                            }
                            // Left and Top come from where the page is painted, and RangePoint
                            // from the top-left of the page's visible range. This places the
                            // annotation relative to the on-screen page.
                            ve.ClientRect = AnnotCore.ClientRect;
                            ve.Rotation = AnnotCore.Rotation;
                            ve.Left = (int)taskelement.PaintRange.Left;
                            ve.RangePoint = new Point(taskelement.RectRange.Left, taskelement.RectRange.Top);
                            ve.Top = (int)taskelement.PaintRange.Top;

                            ve.VisualRect = AnnotCore.VisualRect;
                            ve.PaintOffset = AnnotCore.PaintOffset;
                            ve.PaintRect = AnnotCore.PaintRect;
                            ve.ArrangeZoom(AnnotCore.CurrentZoom);

                            // Annotations marked IsLogicRemoved keep their visual but are left out
                            // of both the page's list and the result, so they are not painted.
                            if (!AnnotCore.IsLogicRemoved)
                            {
                                taskelement.AnnotVisualList.Add(ve);
                                ret.Add(ve);
                            }
                            
                        }
                    }
                }
            }

            // After the pass, every returned visual found in the active list is marked active,
            // except link views.
            if (activeAnnotList.Count > 0) {
                foreach (var paintAnnot in ret)
                {
                    if(activeAnnotList.Where(x=> x.AnnotIndex == paintAnnot.AnnotIndex && x.PageIndex == paintAnnot.PageIndex).Count() > 0 && !(paintAnnot is LinkAnnotView))
                    {
                        paintAnnot.StatueActive = ActiveStatue.Actived;
                    }
                }
            }


            return ret;
        }

        /// <summary>
        /// Builds the text edit block.
        /// </summary>
        /// <param name="Viewer">The PagesViewer instance.</param>
        /// <param name="RenderJobList">The list of render jobs.</param>
        /// <param name="activeEditList">The list of active edit visuals.</param>
        /// <param name="rebuildAnnot">Flag indicating whether to rebuild annotations.</param>
        /// <returns>A list of text edit visuals.</returns>
        public List<TextEditVisual> BuildTextEditBlock(PagesViewer Viewer, List<RenderJobItem> RenderJobList, List<BaseEditVisual> activeEditList, bool rebuildAnnot = false)
        {
            // Pairs each text edit core in the jobs with a TextEditVisual, reusing the viewer's
            // own visual for the same edit and page index. Selection and caret state are carried
            // over from the active edit list. A block the viewer has just created is entered once.
            List<TextEditVisual> ret = new List<TextEditVisual>();
            if (rebuildAnnot)
            {
                // A rebuild clears the selection rectangles and caret of every existing text edit
                // visual before they are paired again.
                foreach (var item in Viewer.TextEditControlList.ToArray())
                {
                    if (item.SelectTextRects != null)
                    {
                        item.SelectTextRects.Clear();
                    }
                    item.isDrawCaret = false;
                    item.RemoveCaret();
                }
            }
            foreach (var tt in RenderJobList)
            {
                for (int i = 0; i < tt.RenderTaskList.Count; i++)
                {
                    var taskelement = tt.RenderTaskList[i];
                    taskelement.TextEditVisualList.Clear();
                    foreach (var TextEditCore in taskelement.TextEditCoreList)
                    {
                        // A visual is found by edit index and page index. When none exists, a new
                        // one is created with those indices.
                        var ve = Viewer.TextEditControlList.Where(x => x.EditIndex == TextEditCore.EditIndex && x.PageIndex == TextEditCore.PageIndex).FirstOrDefault();
                        bool createTextEditClearSelect=false;
                        if (ve == null)
                        {
                            ve = new TextEditVisual();
                            ve.PageIndex = TextEditCore.PageIndex;
                            ve.EditIndex = TextEditCore.EditIndex;
                            // When the missing visual is the block the viewer has just created,
                            // that object is used instead. It is activated, given the core's paint
                            // offset and set to draw its caret. The follow-up entry steps run
                            // later only when this is not a rebuild.
                            if(Viewer.CreatedTextEdit!=null && TextEditCore.PageIndex == Viewer.CreatedTextEdit.PageIndex && TextEditCore.EditIndex==Viewer.CreatedTextEdit.EditIndex)
                            {
                                Viewer.CreatedTextEdit.StatueActive = ActiveStatue.Actived;
                                Viewer.CreatedTextEdit.PaintOffset = TextEditCore.PaintOffset;
                                ve = Viewer.CreatedTextEdit;
                                ve.isDrawCaret = true;
                                createTextEditClearSelect = true;
                                if (rebuildAnnot)
                                {
                                    createTextEditClearSelect = false;
                                }
                            }
                        }
                        if (ve != null)
                        {
                            // When the edit is in the active list, its state and selection
                            // rectangles move to this visual, and the list entry is replaced by
                            // it. The caret is copied only when the source has a positive caret
                            // height.
                            if (activeEditList != null && activeEditList.Count > 0)
                            {
                                var ave = activeEditList.Where(x => x.PageIndex == TextEditCore.PageIndex && x.EditIndex == TextEditCore.EditIndex).FirstOrDefault();
                                if (ave != null)
                                {
                                    ve.StatueActive = ave.StatueActive;
                                    TextEditVisual tev = ave as TextEditVisual;
                                    if (tev != null)
                                    {
                                        ve.SelectTextRects = tev.SelectTextRects;
                                    }
                                    if (tev!=null && tev.CaretHeight > 0)
                                    {
                                        // The caret is shown only when the block is visible
                                        // (VisualRect not empty) and it is the sole active edit. A
                                        // multi-selection therefore shows no caret.
                                        ve.isDrawCaret = TextEditCore.VisualRect != Rect.Empty && activeEditList.Count == 1;
                                        ve.CaretHeight = tev.CaretHeight;
                                        ve.CaretPos = tev.CaretPos;
                                        if(ve.CaretHeight == 0)
                                        {
                                            ve.isDrawCaret = false;
                                        }
                                    }
                                    activeEditList[activeEditList.IndexOf(ave)] = ve;
                                }
                            }
                            ve.RawData = TextEditCore;
                            ve.ClientRect = TextEditCore.ClientRect;
                            ve.PaintOffset = TextEditCore.PaintOffset;
                            ve.PaintRect = TextEditCore.PaintRect;
                            ve.ArrangeZoom(TextEditCore.CurrentZoom);
                            // Blocks with an empty VisualRect are updated but are neither painted
                            // nor returned.
                            if (TextEditCore.VisualRect != Rect.Empty)
                            {
                                taskelement.TextEditVisualList.Add(ve);
                                ret.Add(ve);
                            }
                        }
                        // Enters the newly created block: the previous edit selection is cleared,
                        // and the visual is activated, added to the viewer and to the
                        // multi-selection. The caret goes to the created block's position, and the
                        // edit-active event fires. CreatedTextEdit is then cleared so this happens
                        // only once.
                        if (createTextEditClearSelect)
                        {
                            Viewer.ClearSelectPDFEdit(true);
                            ve.StatueActive = ActiveStatue.Actived;
                            Viewer.AddVisual(ve);
                            Viewer.MultiSelectEditList.Add(ve);
                            ve.ControlPointIndex = 0;
                            ve.EnterTextBlock(Viewer.CreatedTextEdit.CaretPos,false);
                            Viewer.InvokePDFEditActiveHandler(ve.GetPDFEditEvent());
                            Viewer.CreatedTextEdit = null;
                        }
                        // Places and draws the caret for any visual flagged for it, including one
                        // whose VisualRect is empty.
                        if (ve.isDrawCaret)
                        {
                            ve.SetCaretPos(ve.CaretPos,Viewer);
                            ve.DrawTextCaret?.Draw(false);
                        }
                    }
                   

                }
            }


            return ret;
        }

        /// <summary>
        /// Builds the image edit block.
        /// </summary>
        /// <param name="Viewer">The PagesViewer instance.</param>
        /// <param name="RenderJobList">The list of render jobs.</param>
        /// <param name="activeEditList">The list of active edit visuals.</param>
        /// <returns>A list of image edit visuals.</returns>
        public List<ImageEditVisual> BuildImageEditBlock(PagesViewer Viewer, List<RenderJobItem> RenderJobList, List<BaseEditVisual> activeEditList)
        {
            // Pairs each image edit core in the jobs with an ImageEditVisual and refreshes its
            // geometry. Unlike text blocks, every paired visual is returned whatever its
            // VisualRect, and there is no rebuild step. The loop variable TextEditCore here
            // iterates ImageEditCoreList.
            List<ImageEditVisual> ret = new List<ImageEditVisual>();

            foreach (var tt in RenderJobList)
            {
                for (int i = 0; i < tt.RenderTaskList.Count; i++)
                {
                    var taskelement = tt.RenderTaskList[i];
                    taskelement.ImageEditVisualList.Clear();
                    foreach (var TextEditCore in taskelement.ImageEditCoreList)
                    {
                        var ve = Viewer.ImageEditControlList.Where(x => x.EditIndex == TextEditCore.EditIndex && x.PageIndex == TextEditCore.PageIndex).FirstOrDefault();
                        if (ve == null)
                        {
                            ve = new ImageEditVisual();
                            ve.PageIndex = TextEditCore.PageIndex;
                            ve.EditIndex = TextEditCore.EditIndex;

                            // When the viewer has no visual for the image, one from the active
                            // list with the same page and edit index is reused in place of the
                            // fresh one. This keeps its selection state.
                            if (activeEditList != null && activeEditList.Count > 0)
                            {
                                var ave = activeEditList.Where(x => x.PageIndex == TextEditCore.PageIndex && x.EditIndex == TextEditCore.EditIndex).FirstOrDefault();
                                if (ave != null && ave is ImageEditVisual)
                                {
                                    ve = activeEditList[activeEditList.IndexOf(ave)] as ImageEditVisual;
                                }
                            }

                        }
                        if (ve != null)
                        {
                            ve.RawData = TextEditCore;
                            ve.ClientRect = TextEditCore.ClientRect;
                            ve.PaintOffset = TextEditCore.PaintOffset;
                            ve.PaintRect = TextEditCore.PaintRect;
                            ve.ArrangeZoom(TextEditCore.CurrentZoom);
                            taskelement.ImageEditVisualList.Add(ve);
                            ret.Add(ve);
                        }
                    }
                }
            }


            return ret;
        }

        /// <summary>
        /// Paint RenderAnnot.
        /// </summary>
        /// <param name="Viewer">Current PagesViewer object</param>
        /// <param name="RenderJobList">Rendering job list</param>
        public void PaintRenderAnnot(PagesViewer Viewer, List<RenderJobItem> RenderJobList)
        {
            // Adds each annotation visual of the jobs to the viewer and draws it there. Links are
            // skipped when hidden, judged here by the annotation type rather than by the view
            // class.
            foreach (var tt in RenderJobList)
            {
                for (int i = 0; i < tt.RenderTaskList.Count; i++)
                {
                    foreach (var item in tt.RenderTaskList[i].AnnotVisualList)
                    {
                        if (item.AnnotCore.Type == GalleFen.PDFAnnotation.C_ANNOTATION_TYPE.C_ANNOTATION_LINK && Viewer.ShowLink == false)
                        {
                            continue;
                        }
                        Viewer.AddVisual(item);
                        // An active annotation keeps its active state only while it is in the
                        // viewer's multi-selection; otherwise it is drawn inactive.
                        if (item.StatueActive == ActiveStatue.Actived && !Viewer.MultiSelectAnnotList.Contains(item))
                        {
                            item.StatueActive = ActiveStatue.NoActive;
                        }
                        // Widgets are highlighted when the viewer asks for form highlighting or
                        // the mouse is in the form edit tool. A failure while drawing one
                        // annotation is swallowed so the remaining annotations are still drawn.
                        try
                        {
                            if (item is AnnotEvent.WidgetView)
                            {
                                ((AnnotEvent.WidgetView)item).IsFormFieldHighlight = Viewer.IsFormFieldHighlight || Viewer.MouseMode == MouseModes.FormEditTool;
                            }
                            item.OpenDraw();
                            item.Draw();
                            item.CloseDraw();
                        }
                        catch (Exception)
                        {
                            // ignored
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Draws the jobs' annotation visuals straight into the given DrawingContext rather than
        /// adding them to the viewer. Link views are skipped when hidden.
        /// </summary>
        public void PaintRenderAnnotToVisual(PagesViewer viewer, DrawingContext dc, List<RenderJobItem> renderJobList)
        {
            foreach (var tt in renderJobList)
            {
                for (int i = 0; i < tt.RenderTaskList.Count; i++)
                {
                    foreach (var item in tt.RenderTaskList[i].AnnotVisualList)
                    {
                        if (item is LinkAnnotView && viewer.ShowLink == false)
                        {
                            continue;
                        }
                        // A text highlight needs the current view as its background, so a fresh
                        // view image is taken for each highlight, along with the viewport size.
                        if (item is TextHightlightAnnot)
                        {
                            viewer.GetViewImage();
                            (item as TextHightlightAnnot).SourceBg = viewer.LastViewImage;
                            (item as TextHightlightAnnot).ViewportWidth = (int)viewer.ViewportWidth;
                            (item as TextHightlightAnnot).ViewportHeight = (int)viewer.ViewportHeight;
                        }

                        if (item is AnnotEvent.WidgetView)
                        {
                            ((AnnotEvent.WidgetView)item).IsFormFieldHighlight = viewer.IsFormFieldHighlight || viewer.MouseMode == MiveVo.PdfViewer.MouseModes.FormEditTool;
                        }

                        item.OpenDraw();
                        item.Draw();
                        item.CloseDraw();
                        // Each Drawing is placed with its own coordinates; unlike RenderAnnot, it
                        // is not wrapped in an image at PaintRect.
                        if (item.Drawing != null)
                        {
                            dc.DrawDrawing(item.Drawing);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Paint textediting
        /// </summary>
        /// <param name="Viewer">Current PagesViewer object</param>
        /// <param name="RenderJobList">Rendering job list</param>
        public void PaintTextEdit(PagesViewer Viewer, List<RenderJobItem> RenderJobList)
        {
            // Draws the image edit visuals and then the text edit visuals of each page, adding
            // each to the viewer after drawing it. Image visuals are added before the text ones of
            // the same page.
            foreach (var tt in RenderJobList)
            {
                for (int i = 0; i < tt.RenderTaskList.Count; i++)
                {
                    var taskelement = tt.RenderTaskList[i];
                    foreach (var item in taskelement.ImageEditVisualList)
                    {
                        item.OpenDraw();
                        item.Draw();
                        item.CloseDraw();
                        Viewer.AddVisual(item);
                    }

                    foreach (var item in taskelement.TextEditVisualList)
                    {
                        item.OpenDraw();
                        item.Draw();
                        item.CloseDraw();
                        Viewer.AddVisual(item);
                    }
                }
            }
        }

        #endregion

        #region Select Text

        /// <summary>
        /// Set the text selection range in RenderViewer based on the provided SelectTextItem.
        /// </summary>
        /// <param name="SelectTextItem">The TextSelectInfo object containing the selected text information.</param>
        public void SetTextSelectRange(TextSelectInfo SelectTextItem, bool isRange = true)
        {
            // Fills in, for each page of the selection, the selected text, its rectangles and the
            // start and end points used. A null item does nothing.
            if (SelectTextItem == null)
            {
                return;
            }
            for (int i = SelectTextItem.StartPage; i <= SelectTextItem.EndPage; i++)
            {

                // Only pages in the last painted span (RenderPageStart..RenderPageEnd) are
                // computed. Selected pages outside it keep whatever entries they already have.
                if (i >= RenderPageStart && i <= RenderPageEnd)
                {
                    PageElement pe = PageElementList[i];
                    Point jobStart = new Point(0, 0);
                    // A middle page is selected from its origin to its far corner. The pixel size
                    // is converted to points at 72 per inch; for example, if Helpers.Dpi is 96, a
                    // width of 816 gives 612. The first page starts at StartPoint and the last
                    // ends at EndPoint.
                    Point jobEnd = new Point(pe.PageSize.Width / Helpers.Dpi * 72, pe.PageSize.Height / Helpers.Dpi * 72);

                    if (i == SelectTextItem.StartPage)
                    {
                        jobStart = SelectTextItem.StartPoint;
                    }
                    if (i == SelectTextItem.EndPage)
                    {
                        jobEnd = SelectTextItem.EndPoint;
                    }
                    var isHad = true;
                    // Pages whose stored start and end points equal the new ones are skipped, so
                    // unchanged pages are not queried again.
                    if (SelectTextItem.PageSelectPointList.ContainsKey(i))
                    {
                        var KVitem = SelectTextItem.PageSelectPointList[i];
                        if (KVitem.Key == jobStart && KVitem.Value == jobEnd)
                        {
                            isHad = false;
                        }
                    }

                    if (isHad)
                    {
                        // With isRange false, the word under jobStart is taken through
                        // GetDoubleClickText, and its single bounding rectangle becomes the page's
                        // only selection rectangle.
                        if (isRange == false)
                        {
                            Rect outrent = Rect.Empty;
                            SelectTextItem.PageSelectText[i] = CPDFWrapper.GetDoubleClickText(Document, i, jobStart, ref outrent);
                            SelectTextItem.PageSelectPointList[i] = new KeyValuePair<Point, Point>(jobStart, jobEnd);
                            SelectTextItem.PageSelectTextRectList[i] = new List<Rect>() { outrent };
                        }
                        else
                        {
                            SelectTextItem.PageSelectTextRectList[i] = CPDFWrapper.GetSelectTextRect(Document, i, jobStart, jobEnd);
                            SelectTextItem.PageSelectPointList[i] = new KeyValuePair<Point, Point>(jobStart, jobEnd);
                            SelectTextItem.PageSelectText[i] = CPDFWrapper.GetSelectText(Document, i, jobStart, jobEnd);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Paint Text Select Range in RenderViewer.
        /// </summary>
        /// <param name="dc">The DrawingContext object to draw on.</param>
        /// <param name="SelectTextItem">The TextSelectInfo object containing the text selection information.</param>
        /// <param name="JobFrame">The RenderFrame object representing the current frame.</param>
        public void PaintTextSelectRange(DrawingContext dc, TextSelectInfo SelectTextItem, RenderFrame JobFrame)
        {
            // Fills every stored selection rectangle of each page in the frame. Each rectangle is
            // clipped to that page's painted border so highlights never spill off the page.
            foreach (var RJItem in JobFrame.Job)
            {
                foreach (var RangeRectItem in RJItem.RenderTaskList)
                {
                    if (SelectTextItem.PageSelectTextRectList.ContainsKey(RangeRectItem.PageIndex))
                    {
                        foreach (var SubRectItem in SelectTextItem.PageSelectTextRectList[RangeRectItem.PageIndex])
                        {
                            Rect ResultRect = SubRectItem;
                            PageElement PE = PageElementList[RangeRectItem.PageIndex];
                            if (JobFrame.Doc != null && SelectTextItem.RotateRecord)
                            {
                                var page = JobFrame.Doc.PageAtIndex(RangeRectItem.PageIndex, true);
                                if (page != null)
                                {
                                    // When RotateRecord is set, rectangles are adjusted by the
                                    // difference between the page's current rotation and the
                                    // rotation recorded with the selection. Multiplying by 90
                                    // shows rotation is counted in quarter turns.
                                    int rotateValue = page.Rotation - SelectTextItem.PageRotate;
                                    if (rotateValue != 0)
                                    {
                                        Size pageSize = Helpers.GetDpiUnrelatedSize(PE.PageSize);
                                        Matrix offsetMM = new Matrix();

                                        // The page box is turned by minus the difference to get
                                        // its rotated size, and that size is rescaled by 72/96.
                                        // The selection rectangle and the box are both turned by
                                        // the difference about the box's centre in that space.
                                        offsetMM.RotateAt(-rotateValue * 90, pageSize.Width / 2, pageSize.Height / 2);
                                        Rect rect = new Rect(0, 0, pageSize.Width, pageSize.Height);
                                        rect.Transform(offsetMM);
                                        offsetMM = new Matrix();
                                        offsetMM.RotateAt(rotateValue * 90, rect.Width / 96 * 72 / 2, rect.Height / 96 * 72 / 2);
                                        rect = new Rect(0, 0, rect.Width / 96 * 72, rect.Height / 96 * 72);
                                        ResultRect.Transform(offsetMM);
                                        rect.Transform(offsetMM);

                                        // The selection is shifted by the rotated box's top-left,
                                        // so it is measured from the rotated page's origin again.
                                        ResultRect = new Rect(ResultRect.Left - rect.Left, ResultRect.Top - rect.Top, ResultRect.Width, ResultRect.Height);
                                    }
                                }
                            }

                            Rect Midrect = RangeRectItem.PaintBorder;
                            // Points become painted units as value / 72 × zoom × Dpi, minus the
                            // crop offset times zoom. For example, 72 points at zoom 1 with Dpi 96
                            // give 96. The result is then offset by the page's painted border
                            // position.
                            Rect Rrect = new Rect(ResultRect.Left / 72 * JobFrame.ZoomFactor * Helpers.Dpi - PE.CropLeft * JobFrame.ZoomFactor, ResultRect.Top / 72 * JobFrame.ZoomFactor * Helpers.Dpi - PE.CropTop * JobFrame.ZoomFactor, ResultRect.Width / 72 * JobFrame.ZoomFactor * Helpers.Dpi, ResultRect.Height / 72 * JobFrame.ZoomFactor * Helpers.Dpi);
                            Rrect.X += Midrect.X;
                            Rrect.Y += Midrect.Y;
                            RectangleGeometry geometry = new RectangleGeometry();
                            geometry.Rect = Helpers.GetDpiUnrelatedRect(RangeRectItem.PaintBorder);
                            // The clip is pushed and popped around each rectangle, so every
                            // highlight is clipped separately.
                            dc.PushClip(geometry);
                            dc.DrawRectangle(SelectTextItem.SelectBrush, null, Helpers.GetDpiUnrelatedRect(Rrect));
                            dc.Pop();
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Paint CompareRect in RenderViewer.
        /// </summary>
        /// <param name="dc">The DrawingContext object to draw on.</param>
        /// <param name="rawRect">The raw rectangle to be drawn.</param>
        /// <param name="pageIndex">The index of the page to which the rectangle belongs.</param>
        /// <param name="JobFrame">The RenderFrame object representing the current frame.</param>
        /// <param name="DrawPen">The Pen object used for drawing the rectangle.</param>
        public void PaintCompareRect(DrawingContext dc, Rect rawRect, int pageIndex, RenderFrame JobFrame, Pen DrawPen)
        {
            // Outlines one rectangle, given in page points, on the named page wherever that page
            // is in the frame. The conversion is the same as for text selection, but with no
            // rotation step and no clipping.
            foreach (var RJItem in JobFrame.Job)
            {
                foreach (var RangeRectItem in RJItem.RenderTaskList)
                {
                    if (pageIndex == RangeRectItem.PageIndex)
                    {
                        Rect Rect = rawRect;
                        // Rectangles with zero or negative width or height are not drawn.
                        if (Rect.Width <= 0 || Rect.Height <= 0)
                        {
                            continue;
                        }

                        PageElement PE = PageElementList[RangeRectItem.PageIndex];

                        Rect Midrect = RangeRectItem.PaintBorder;
                        Rect drawRect = new Rect(Rect.Left / 72 * JobFrame.ZoomFactor * Helpers.Dpi - PE.CropLeft * JobFrame.ZoomFactor, Rect.Top / 72 * JobFrame.ZoomFactor * Helpers.Dpi - PE.CropTop * JobFrame.ZoomFactor, Rect.Width / 72 * JobFrame.ZoomFactor * Helpers.Dpi, Rect.Height / 72 * JobFrame.ZoomFactor * Helpers.Dpi);
                        drawRect.X += Midrect.X;
                        drawRect.Y += Midrect.Y;

                        dc.DrawRectangle(null, DrawPen, Helpers.GetDpiUnrelatedRect(drawRect));
                    }
                }
            }

        }

        #endregion

        #region public method

        /// <summary>
        /// Get the index of the VirtualElement at a specific position in RenderViewer.
        /// </summary>
        /// <param name="CursorPos">The position of the cursor.</param>
        /// <param name="NextHorizontalOffset">The next horizontal offset.</param>
        /// <param name="NextVerticalOffset">The next vertical offset.</param>
        /// <param name="ViewWidth">The width of the view.</param>
        /// <param name="ViewHeight">The height of the view.</param>
        /// <returns>The index of the VirtualElement at the specified position, or -1 if not found.</returns>
        public int GetVirtualElementIndexAtPos(Point CursorPos, int NextHorizontalOffset, int NextVerticalOffset, int ViewWidth, int ViewHeight)
        {
            // In Single and Double modes, when the current row fits wholly in the view, it is
            // returned directly. Book mode is not part of this check.
            if (ModeView == ViewMode.Single || ModeView == ViewMode.Double)
            {
                if (CurrentRenderIndex != -1 && CurrentRenderIndex < VirtualElementList.Count)
                {
                    VirtualElement tt = VirtualElementList[CurrentRenderIndex];
                    if (tt != null && tt.ShowHeight < ViewHeight && tt.ShowWidth < ViewWidth)
                    {
                        return CurrentRenderIndex;
                    }
                }
            }
            // Otherwise the visible rows are hit-tested on the vertical axis alone, using the
            // cursor Y plus the scroll offset against Top..Top+ShowHeight. Nothing hit gives -1.
            KeyValuePair<int, int> temp = GetVirtualElement(NextHorizontalOffset, NextVerticalOffset, ViewWidth, ViewHeight);
            for (int i = temp.Key; i <= temp.Value && i > -1; i++)
            {
                VirtualElement tt = VirtualElementList[i];
                if (tt.Top <= CursorPos.Y + NextVerticalOffset && tt.Top + tt.ShowHeight > CursorPos.Y + NextVerticalOffset)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Retrieves the VirtualElement at the specified index from the RenderViewer.
        /// </summary>
        /// <param name="Index">The index of the VirtualElement to retrieve.</param>
        /// <returns>The VirtualElement at the specified index, or null if the index is out of range.</returns>
        public VirtualElement GetVirtualElementAtIndex(int Index)
        {
            // Out-of-range indices, negative ones included, give null instead of throwing.
            if (Index >= 0 && Index < VirtualElementList.Count)
            {
                return VirtualElementList[Index];
            }
            return null;
        }

        /// <summary>
        /// Get the offset value for the current visible area in RenderViewer's single mode.
        /// </summary>
        /// <param name="NextHorizontalOffset">The next horizontal offset.</param>
        /// <param name="NextVerticalOffset">The next vertical offset.</param>
        /// <param name="ViewWidht">The width of the view.</param>
        /// <param name="ViewHeight">The height of the view.</param>
        /// <param name="IsMoveDown">Indicates whether the movement is downward.</param>
        /// <param name="isWheel">Indicates whether the mouse wheel is being used.</param>
        /// <param name="needLoad">Outputs whether the page needs to be loaded.</param>
        /// <returns>The adjusted vertical offset for the current visible area.</returns>
        public double GetSingleModeOffset(int NextHorizontalOffset, int NextVerticalOffset, int ViewWidht, int ViewHeight, bool IsMoveDown, bool isWheel, out bool needLoad)
        {
            // Snaps the scroll offset to whole rows for page-at-a-time modes and updates
            // ArrangeShowIndex. needLoad reports whether the caller should repaint with the
            // returned offset.
            double adjvalue = NextVerticalOffset;
            needLoad = false;
            KeyValuePair<int, int> temp = GetVirtualElement(NextHorizontalOffset, NextVerticalOffset, ViewWidht, ViewHeight);
            // When the view overlaps only one row, the offset is kept and needLoad is set. When
            // ArrangeShowIndex is out of range, the offset is kept and needLoad stays false.
            if (temp.Key != -1 && temp.Value != -1 && temp.Key != temp.Value)
            {
                if (ArrangeShowIndex >= 0 && ArrangeShowIndex < VirtualElementList.Count)
                {
                    if (isWheel)
                    {
                        // A wheel step down moves to the next row (stopping at the last) and
                        // aligns its top with the view.
                        if (IsMoveDown)
                        {
                            ArrangeShowIndex++;
                            if (ArrangeShowIndex >= VirtualElementList.Count)
                            {
                                ArrangeShowIndex = VirtualElementList.Count - 1;
                            }
                            adjvalue = VirtualElementList[ArrangeShowIndex].Top;
                        }
                        else
                        {
                            // A wheel step up moves to the previous row and aligns its bottom with
                            // the view's bottom, less padding. For example, Top 10, ShowHeight
                            // 1210, view 900 and padding 10 give 10 + 1210 - 900 - 10 = 310.
                            // Inside the first row it always goes to row 0.
                            ArrangeShowIndex--;
                            if (ArrangeShowIndex < 0)
                            {
                                ArrangeShowIndex = 0;
                            }
                            if (NextVerticalOffset < VirtualElementList[0].Top + VirtualElementList[0].ShowHeight)
                            {
                                ArrangeShowIndex = 0;
                            }
                            adjvalue = VirtualElementList[ArrangeShowIndex].Top + VirtualElementList[ArrangeShowIndex].ShowHeight - ViewHeight-RenderPadding;
                        }
                        needLoad = true;
                    }
                    else
                    {
                        // Dragging down picks the row before the first one whose Top lies below
                        // the offset, clamped to a valid index, and aligns its top. If no row in
                        // the range starts below the offset, the offset is kept and needLoad stays
                        // false.
                        if (IsMoveDown)
                        {
                            for (int i = temp.Key; i <= temp.Value; i++)
                            {
                                if (NextVerticalOffset < VirtualElementList[i].Top)
                                {
                                    ArrangeShowIndex = i - 1;
                                    if (ArrangeShowIndex >= VirtualElementList.Count)
                                    {
                                        ArrangeShowIndex = VirtualElementList.Count - 1;
                                    }
                                    if (ArrangeShowIndex < 0)
                                    {
                                        ArrangeShowIndex = 0;
                                    }
                                    adjvalue = VirtualElementList[ArrangeShowIndex].Top;
                                    needLoad = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Dragging up picks the last row whose Top is at or above the offset.
                            // The offset becomes the larger of its top and its bottom minus the
                            // view height, so a row taller than the view shows its top.
                            for (int i = temp.Value; i >= temp.Key; i--)
                            {
                                if (NextVerticalOffset >= VirtualElementList[i].Top)
                                {
                                    ArrangeShowIndex = i;
                                    if (ArrangeShowIndex < 0)
                                    {
                                        ArrangeShowIndex = 0;
                                    }
                                    if (ArrangeShowIndex >= VirtualElementList.Count)
                                    {
                                        ArrangeShowIndex = VirtualElementList.Count - 1;
                                    }
                                    needLoad = true;
                                    adjvalue = Math.Max(VirtualElementList[ArrangeShowIndex].Top, VirtualElementList[ArrangeShowIndex].Top + VirtualElementList[ArrangeShowIndex].ShowHeight - ViewHeight);
                                    break;
                                }
                            }
                            // When the offset is still within the first row, the up-drag result is
                            // replaced by row 0, aligned to its bottom.
                            if (NextVerticalOffset < VirtualElementList[0].Top + VirtualElementList[0].ShowHeight)
                            {
                                ArrangeShowIndex = 0;
                                needLoad = true;
                                adjvalue = VirtualElementList[ArrangeShowIndex].Top + VirtualElementList[ArrangeShowIndex].ShowHeight - ViewHeight;
                            }
                        }
                    }
                }
            }
            else
            {
                needLoad = true;
            }

            return adjvalue;

        }

        /// <summary>
        /// PagesViewer Get index
        /// </summary>
        /// <param name="ClickPoint">Click position</param>
        /// <param name="PageIndex">Output of record page ID</param>
        /// <param name="PagePoint">Output record page ID relative coordinates</param>
        public void ConvertViewPointToPage(System.Windows.Point ClickPoint, out int PageIndex, out System.Windows.Point PagePoint)
        {
            // Maps a view point to a page index and a point on that page, searching only the rows
            // painted last. When no page is hit, the outputs stay at -1 and (-1, -1).
            PageIndex = -1;
            PagePoint = new System.Windows.Point(-1, -1);
            System.Windows.Point ActualClickPoint = Helpers.GetDpiRelatedPoint(ClickPoint);
            for (int i = RenderStartIndex; i <= RenderEndIndex && i > -1; i++)
            {
                // Stops early when the painted range reaches past the current row list, as can
                // happen after the layout was rebuilt with fewer rows.
                if (VirtualElementList.Count <= i)
                {
                    return;
                }
                VirtualElement tt = VirtualElementList[i];
                for (int j = 0; j < tt.Count; j++)
                {
                    PageElement pd = tt.Content[j];
                    if (pd.RenderTask != null)
                    {
                        RangeRect rr = pd.RenderTask;
                        if (rr.PaintRange.Contains(ActualClickPoint))
                        {
                            PageIndex = pd.PageIndex;
                            // The page point is the page's visible-rectangle origin plus the
                            // click's offset inside the painted range. It stays in the page's
                            // zoomed coordinates and is not converted to points.
                            PagePoint = new Point(pd.VisibleRect.Left + (ActualClickPoint.X - rr.PaintRange.Left), pd.VisibleRect.Top + (ActualClickPoint.Y - rr.PaintRange.Top));
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get Virtual document By PageIndex
        /// </summary>
        /// <param name="PageIndex">Index</param>
        /// <returns>Virtual document</returns>
        public VirtualElement GetVirtualElementByPageIndex(int PageIndex)
        {
            // Linear search through every row's pages. Returns the first row holding the page, or
            // null when no row does.
            foreach (var tt in VirtualElementList)
            {
                foreach (var pd in tt.Content)
                {
                    if (pd.PageIndex == PageIndex)
                    {
                        return tt;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Has PageElement  By PageIndex
        /// </summary>
        /// <param name="pageIndex">pageIndex</param>
        /// <returns>PageElement</returns>
        public PageElement GetPageElement(int pageIndex)
        {
            // Relies on PageElementList being ordered by page index. A missing, empty or
            // out-of-range list gives null.
            if (PageElementList != null && PageElementList.Count > 0 && pageIndex >= 0 && PageElementList.Count > pageIndex)
            {
                return PageElementList[pageIndex];
            }
            return null;
        }

        #endregion

    }


}
