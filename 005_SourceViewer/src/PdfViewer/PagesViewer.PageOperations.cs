/*
 * Handles page-level actions for a WPF panel that shows rendered PDF pages and scrolls through
 * them. It highlights search hits and a comparison rectangle and scrolls them into view, and it
 * rotates pages and then lays out the pages and scroll extent again. It selects annotations by
 * page and index, builds comment lists from page annotations, resets or checks form widgets, and
 * moves selected edit regions as one undoable group. Several methods share cached bitmaps:
 * LastRenderImage holds the rendered pages and LastViewImage holds pages plus annotations. Small
 * Invoke methods pass internal actions to the public event handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using GalleFen.PDFPage;
using MiveVo.AnnotEvent;
using GalleFen.PDFDocument;
using GalleFen.PDFAnnotation;
using GalleFen.Import;
using GalleFen.PDFAnnotation.Form;
using System.Windows.Documents;
using static GalleFen.PDFAnnotation.CPDFAnnotation;
using GalleFen.PDFPage.Edit;


#pragma warning disable IDE0044, IDE0060, IDE0017, CA1822, IDE0051

namespace MiveVo.PdfViewer
{
    /// <summary>
    /// Encapsulates the rendered pages and views them.
    /// </summary>
    internal partial class PagesViewer : Panel, IScrollInfo
    {
        // 公开属性和依赖属性

        #region DependencyProperty

        /// <summary>
        /// 鼠标模式
        /// </summary>
        //Identified the MouseMode dependency property
        public static readonly DependencyProperty MouseModeProperty = DependencyProperty.Register("MouseMode",
               typeof(MouseModes), typeof(PagesViewer),
               new FrameworkPropertyMetadata(MouseModes.Default,
                  FrameworkPropertyMetadataOptions.Journal,
                  new PropertyChangedCallback((o, e) => { })));

        #endregion


        /// <summary>
        /// 显示链接
        /// </summary>
        //Identified the ShowLink dependency property
        public static readonly DependencyProperty ShowLinkProperty = DependencyProperty.Register("ShowLink",
               typeof(bool), typeof(PagesViewer),
               new FrameworkPropertyMetadata(false,
                  FrameworkPropertyMetadataOptions.Journal,
                  new PropertyChangedCallback((o, e) =>
                  {
                      (o as PagesViewer).RemoveLinkVisual();
                  })));

        #region DependencyProperty

        /// <summary>
        /// 绘制模式
        /// </summary>
        //Identified the DrawMode dependency property
        public static readonly DependencyProperty DrawModeProperty = DependencyProperty.Register("DrawMode",
               typeof(DrawModes), typeof(PagesViewer),
               new FrameworkPropertyMetadata(DrawModes.Draw_Mode_Normal,
                  FrameworkPropertyMetadataOptions.Journal,
                  new PropertyChangedCallback((o, e) =>
                  {
                      (o as PagesViewer).LastViewRect = Rect.Empty;
                      (o as PagesViewer).InvalidateVisual();
                  })));

        #endregion

        #region DependencyProperty

        /// <summary>
        /// 文档
        /// </summary>
        //Identified the Document dependency property
        public static readonly DependencyProperty DocumentProperty = DependencyProperty.Register("Document",
               typeof(CPDFDocument), typeof(PagesViewer),
               null);

        #endregion

        /// <summary>
        /// Static, so every PagesViewer instance shares this one list; the private setter stops
        /// outside code from replacing it, but callers can still change its contents.
        /// </summary>
        static internal List<PDFEditCommandData> LastPDFEditArgsList { get; private set; } = new List<PDFEditCommandData>();

        #region 方法实现

        /// <summary>
        /// 设置页面搜索文本
        /// </summary>
        /// <param name="searchTexts">搜索工具集</param>
        /// <param name="selectBrush">选择文本的画笔</param>
        public void SetPageSelectText(List<TextSearchItem> searchTexts, SolidColorBrush selectBrush)
        {
            // An empty result list does nothing: the previous highlight stays and no scrolling
            // happens, so callers clear with ClearPageSelectText.
            if (searchTexts.Count > 0)
            {
                TextSelectInfo selectInfo = new TextSelectInfo();
                selectInfo.SelectBrush = selectBrush;
                // StartPage and EndPage cover the lowest to highest hit page; hits on pages 3, 7
                // and 5 give the range 3 to 7.
                selectInfo.StartPage = searchTexts.Min(c => c.PageIndex);
                selectInfo.EndPage = searchTexts.Max(c => c.PageIndex);
                //搜索出来的文本没顺序，需要设置查找到的旋转角度
                selectInfo.PageRotate = searchTexts[0].PageRotate;
                // RotateRecord together with PageRotate keeps the rotation the hits were found
                // under, so a later rotation can be allowed for.
                selectInfo.RotateRecord = true;
                // Hits are grouped by distinct page; within a page, rectangles keep their order
                // from the input list.
                List<int> pageIndexList = searchTexts.Select(c => c.PageIndex).Distinct().ToList();
                foreach (int pageIndex in pageIndexList)
                {
                    foreach (TextSearchItem search in searchTexts.Where(c => c.PageIndex == pageIndex).ToList())
                    {
                        // A page's rectangle list is created on its first hit and appended to
                        // after that.
                        if (!selectInfo.PageSelectTextRectList.ContainsKey(pageIndex))
                        {
                            selectInfo.PageSelectTextRectList[pageIndex] = new List<Rect>();
                        }
                        selectInfo.PageSelectTextRectList[pageIndex].Add(search.TextRect);
                    }
                }
                // Replaces any earlier selection as a whole; the old page rectangles are not
                // merged in.
                selectTextInfo = selectInfo;
                //滚动到第一匹配到的文本
                TextSearchItem curSearch = searchTexts[0];
                // The scroll target is the first item in the list, which is not always the topmost
                // hit because results come unordered.
                Rect curRect = curSearch.TextRect;
                if (this.Document != null && renderViewer != null)
                {
                    CPDFPage curSearchPage = this.Document.PageAtIndex(curSearch.PageIndex, true);
                    if (curSearchPage != null)
                    {
                        // The difference in quarter turns between the page's rotation now and its
                        // rotation when the search ran; zero means the stored rectangle still fits
                        // the page.
                        int offsetIndex = curSearchPage.Rotation - curSearch.PageRotate;
                        if (offsetIndex != 0)
                        {
                            // Rotating the page box back by the offset around its centre gives the
                            // box size before rotation, with width and height swapped for odd
                            // offsets.
                            Size pageSize = Helpers.GetDpiUnrelatedSize(renderViewer.PageElementList[curSearch.PageIndex].PageSize);
                            Matrix rotateMatrix = new Matrix();
                            rotateMatrix.RotateAt(-90 * offsetIndex, pageSize.Width / 2, pageSize.Height / 2);
                            Rect newRect = new Rect(0, 0, pageSize.Width, pageSize.Height);
                            newRect.Transform(rotateMatrix);
                            rotateMatrix = new Matrix();
                            // The box is changed from 96-per-inch units to 72-per-inch points,
                            // then turned forward by the offset around its own centre.
                            rotateMatrix.RotateAt(90 * offsetIndex, newRect.Width / 96 * 72 / 2, newRect.Height / 96 * 72/ 2);
                            newRect = new Rect(0, 0, newRect.Width / 96 * 72, newRect.Height / 96 * 72);
                            curRect.Transform(rotateMatrix);
                            newRect.Transform(rotateMatrix);
                            // Subtracting the turned box's top-left moves the rect back to the
                            // page origin. Example: a 600x800 box with offset 1 becomes 600x450
                            // points before rotation; turned about (300,225) it becomes 450x600 at
                            // (75,-75), so 75 is subtracted from Left and 75 is added to Top.
                            curRect = new Rect(curRect.Left - newRect.Left, curRect.Top - newRect.Top, curRect.Width, curRect.Height);
                        }
                    }
                }
                Rect dpiRect = new Rect(curRect.Left * Helpers.ScaleFactor * ZoomFactor, curRect.Top * Helpers.ScaleFactor * ZoomFactor,
                                           curRect.Width * Helpers.ScaleFactor * ZoomFactor, curRect.Height * Helpers.ScaleFactor * ZoomFactor);
                PageElement curPageElement = renderViewer.PageElementList[curSearch.PageIndex];
                // The target sits 10 points above the hit's top so the hit is not flush with the
                // viewport edge, clamped at 0; a Top of 50 gives 40 and a Top of 5 gives 0.
                Point offsetPoint = new Point(curRect.Left, curRect.Top > 10 ? curRect.Top - 10 : 0);
                this.GoToPage(curSearch.PageIndex, offsetPoint);
            }
        }

        /// <summary>
        /// 清除页面搜索文本
        /// </summary>
        public void ClearPageSelectText()
        {
            // Dropping the selection and repainting removes every search highlight at once.
            this.selectTextInfo = null;
            this.InvalidateVisual();
        }

        /// <summary>
        /// 页面选择区域
        /// </summary>
        /// <param name="rawRect">选择区域</param>
        /// <param name="selectPen">画笔工具</param>
        /// <param name="pageIndex">页面信息</param>
        public void SetPageCompareSelectRect(Rect rawRect, Pen selectPen, int pageIndex)
        {
            // The rect, page and pen are stored even when the request is invalid, so drawing code
            // always sees the latest values.
            this.CompareRect = rawRect;
            this.ComparePageIndex = pageIndex;
            this.DrawComparePen = selectPen;
            // The old flag is kept so that, if the new request is invalid, a rectangle already on
            // screen is cleared by a re-arrange.
            bool oldDrawCompareHit = this.DrawCompareHit;
            this.DrawCompareHit = false;
            // Drawing is enabled only for a non-empty rect on a page that exists.
            if (rawRect != Rect.Empty && pageIndex < this.Document.PageCount && pageIndex >= 0)
            {
                this.DrawCompareHit = true;
                // Page points are scaled to device pixels by ScaleFactor and zoom, then offset by
                // the page element's position to give panel coordinates.
                Rect dpiRect = new Rect(rawRect.Left * Helpers.ScaleFactor * ZoomFactor, rawRect.Top * Helpers.ScaleFactor * ZoomFactor,
                                           rawRect.Width * Helpers.ScaleFactor * ZoomFactor, rawRect.Height * Helpers.ScaleFactor * ZoomFactor);
                PageElement curPageElement = renderViewer.PageElementList[pageIndex];
                Rect pageRect = new Rect(dpiRect.Left + curPageElement.Left, dpiRect.Top + curPageElement.Top,
                      dpiRect.Width, dpiRect.Height);
                // Converted back to device-independent units so it can be compared with the scroll
                // offsets and viewport size.
                pageRect = Helpers.GetDpiUnrelatedRect(pageRect);
                Rect viewRect = new Rect(this.HorizontalOffset, this.VerticalOffset, ViewportWidth, ViewportHeight);
                // A rectangle already partly visible only needs a repaint; otherwise the view
                // jumps to its page.
                if (!viewRect.IntersectsWith(pageRect))
                {
                    Point offsetPoint = new Point(rawRect.Left, rawRect.Top > 10 ? rawRect.Top - 10 : 0);
                    this.GoToPage(pageIndex, offsetPoint);
                    // GoToPage may not move horizontally, so the rect's left edge is placed in
                    // DIPs and the horizontal offset is changed only when that edge falls outside
                    // the viewport.
                    var virtualElement = renderViewer.GetVirtualElementByPageIndex(pageIndex);
                    if (virtualElement != null)
                    {
                        // Example: offset X of 144 points at 96 DPI and zoom 1.5 gives
                        // 144/72*96*1.5 = 288 pixels past the page element's left edge before
                        // conversion.
                        var setXLoction = Helpers.GetDpiUnrelatedNum(virtualElement.Left + (offsetPoint.X / 72d) * Helpers.Dpi * ZoomFactor);
                        if (setXLoction < HorizontalOffset || setXLoction > HorizontalOffset + ViewportWidth)
                        {
                            SetHorizontalOffset(setXLoction);
                        }
                    }
                }
                else
                {
                    this.InvalidateVisual();
                }
            }
            else
            {
                if (oldDrawCompareHit)
                {
                    // Runs only when a previous valid rectangle was drawn, so repeated invalid
                    // calls do not keep forcing layout.
                    this.InvalidateArrange();
                }
            }
        }


        /// <summary>
        /// 旋转页面
        /// </summary>
        /// <param name="angle">旋转角度</param>
        /// <param name="isClockwise">顺时针或逆时针</param>
        /// <param name="pageIndex">页码</param>
        public void RotatePage(PageRotate angle, bool isClockwise, int pageIndex = -1)
        {
            // With no document, only the undo history is cleared.
            if (Document != null)
            {
                //取消选择区域
                selectTextInfo = null;
                // A pageIndex of -1 rotates every page; any other value rotates only that page.
                if (pageIndex == -1)
                {
                    for (int i = 0; i < Document.PageCount; i++)
                    {
                        // Counter-clockwise turns are passed as the negated angle, so the engine
                        // gets a signed rotation.
                        Document.RotatePage(i, isClockwise ? (int)angle : -(int)angle);
                    }
                    //释放当前打开的所有页面
                    Document.ReleasePages(-1);
                }
                else
                {
                    // For a single page, its annotations are released, then the page is released
                    // and opened again, so later reads see the rotated page.
                    Document.RotatePage(pageIndex, isClockwise ? (int)angle : -(int)angle);
                    //删除集合
                    CPDFPage curPage = Document.PageAtIndex(pageIndex, true);
                    if (curPage != null)
                    {
                        curPage.ReleaseAllAnnotations();
                    }
                    //释放指定的页
                    Document.ReleasePages(pageIndex);
                    Document.PageAtIndex(pageIndex, true);
                }

                //渲染区域布局显示
                if (renderViewer != null)
                {
                    if (ToolManager != null)
                    {
                        // These four tools are released after any rotation; the other drawing
                        // tools are left active.
                        List<MiveVo.AnnotEvent.AnnotArgsType> removeToolList = new List<MiveVo.AnnotEvent.AnnotArgsType> {
                                                                                          MiveVo.AnnotEvent.AnnotArgsType.SnapshotWithEditTool,
                                                                                          MiveVo.AnnotEvent.AnnotArgsType.AnnotSticky,
                                                                                            MiveVo.AnnotEvent.AnnotArgsType.AnnotLink,
                                                                                            MiveVo.AnnotEvent.AnnotArgsType.AnnotFreeText };
                        ToolManager.ReleaseDrawTool(removeToolList);
                    }
                    // Layout has to run in this order: reset the last view rect so the next render
                    // recomputes it, recompute page sizes, arrange at the viewport width in device
                    // pixels, align pages, then update the scroll extent from the arranged size.
                    LastViewRect = Rect.Empty;
                    renderViewer.CalcExtendPageSize();
                    extendSize = renderViewer.ArrangePage(Helpers.GetDpiRelatedNum(this.ViewportWidth));
                    //对每一页进行居中或者靠左对齐
                    renderViewer.AdjustAlign((int)Helpers.GetDpiRelatedNum(this.ViewportWidth));
                    // UpdateScrollInfo needs the extent that ArrangePage returned, so it must
                    // follow the arrange and align steps.
                    UpdateScrollInfo(extendSize);
                    //水平方向不变
                    SetHorizontalOffset(HorizontalOffset);
                    // Scrolling to the current page's new top keeps the same page in view after
                    // the layout has changed.
                    var cur = renderViewer.GetVirtualElementByPageIndex(PageIndex);
                    if (cur != null)
                    {
                        SetVerticalOffset(Helpers.GetDpiUnrelatedNum((double)cur.Top));
                    };
                    // RebuildAnnot makes the next render recreate annotation visuals for the new
                    // page geometry.
                    RebuildAnnot = true;
                    this.InvalidateVisual();
                }
            }

            //只清空当前撤销记录
            if (this.UndoManager != null)
            {
                // Runs on every RotatePage call, including when Document is null, so no undo step
                // crosses a rotation.
                this.UndoManager.ClearHistory();
            }
        }


        /// <summary>
        /// 修复单图模式分割距离
        /// </summary>
        private double FixSingleModeDistance(double showTop, PageElement showPage)
        {
            //修复跳转超标
            if (this.ModeView == ViewMode.Single || this.ModeView == ViewMode.Double || this.ModeView == ViewMode.Book)
            {
                //当前页面高度大于显示窗口高度
                if (Helpers.GetDpiUnrelatedNum(showPage.PageSize.Height * ZoomFactor) > ViewportHeight)
                {
                    //显示信息在底部则定位到底部
                    if (showPage.Top + ViewportHeight < showTop)
                    {
                        // The target is lower than one viewport below the page top, so the view
                        // aligns to the page bottom. Example: page top 1000, page height 1500,
                        // viewport 600, target 1800 gives 1000+1500-600 = 1900.
                        showTop = showPage.Top + Helpers.GetDpiUnrelatedNum(showPage.PageSize.Height * ZoomFactor) - ViewportHeight;
                    }
                    else
                    {
                        // The target is within the first screen of a tall page, so the page top is
                        // shown.
                        showTop = showPage.Top;
                    }
                }
                else
                {
                    // A page that fits in the viewport is always shown from its top, whatever the
                    // requested position.
                    showTop = showPage.Top;
                }
            }
            // In continuous view modes the requested position is returned unchanged.
            return showTop;
        }

        /// <summary>
        /// ui select annotation (first region scroll)
        /// </summary>
        public bool SelectAnnotation(Dictionary<int, List<int>> selectAnnotDicts)
        {
            // -1 means no scroll target has been found yet; it is checked again before scrolling.
            double jumpTop = -1;
            int jumpLeft = -1;
            List<VisualElement> selectElementList = new List<VisualElement>();
            // One bad page key (null list, out of range, or a page that cannot load) aborts the
            // whole call, leaves the current selection unchanged and returns false.
            bool bValid = true;
            foreach (int pageNum in selectAnnotDicts.Keys)
            {
                List<int> selectIndexList = selectAnnotDicts[pageNum];
                if (selectIndexList == null || pageNum < 0 || renderViewer == null || pageNum >= renderViewer.PageElementList.Count)
                {
                    bValid = false;
                    break;
                }
                var curPage = renderViewer.PageElementList[pageNum];
                // The page is loaded here because annotations are read from the page object and
                // not from the render viewer.
                var curPageInfo = Document.PageAtIndex(pageNum, true);
                if (curPageInfo == null)
                {
                    bValid = false;
                    break;
                }
                var curPageAnnotList = curPageInfo.GetAnnotations();
                if (curPageAnnotList != null)
                {
                    foreach (var index in selectIndexList)
                    {
                        // Annotation indexes out of range are skipped quietly and do not make the
                        // call fail.
                        if (index >= 0 && index < curPageAnnotList.Count)
                        {
                            var curAnnot = curPageAnnotList[index];

                            List<ViewMode> SamePageView = (new List<ViewMode>() { ViewMode.Single, ViewMode.Double, ViewMode.Book });

                            // An existing visual for this annotation is reused; a new one is
                            // created only in the branches below.
                            VisualElement curVisualElement = FindPageAnnot(pageNum, index);
                            CRect annotRect = curAnnot.GetRect();
                            // Annotation points are scaled to device pixels and offset by the
                            // page's position in the panel.
                            Rect annotDpiRect = new Rect(annotRect.left * Helpers.ScaleFactor * ZoomFactor + curPage.Left,
                                                       annotRect.top * Helpers.ScaleFactor * ZoomFactor + curPage.Top,
                                                     annotRect.width() * Helpers.ScaleFactor * ZoomFactor, annotRect.height() * Helpers.ScaleFactor * ZoomFactor);


                            //根据模式不同定位起始偏移不同
                            if (SamePageView.Contains(this.ModeView))
                            {
                                // In page-at-a-time modes the jump target is set for every
                                // selected annotation, so the last one processed decides where the
                                // view goes.
                                jumpTop = annotDpiRect.Top;
                                jumpLeft = (int)annotDpiRect.Left;
                                //判断title之间间距非常小导致跳转问题
                                jumpTop = FixSingleModeDistance(jumpTop, curPage);
                                if (curVisualElement == null)
                                {
                                    curVisualElement = VisualElement.Create(curAnnot, index);
                                }
                                // The target is found in device pixels, adjusted by
                                // FixSingleModeDistance, then converted to DIPs for the scroll
                                // setters.
                                jumpTop = Helpers.GetDpiUnrelatedNum(jumpTop);
                                jumpLeft = Helpers.GetDpiUnrelatedNum(jumpLeft);
                            }
                            else
                            {
                                // In continuous modes the view moves only for an annotation
                                // outside the current viewport.
                                Rect rectRange = new Rect(this.HorizontalOffset, this.VerticalOffset, ViewportWidth, ViewportHeight);
                                annotDpiRect = Helpers.GetDpiUnrelatedRect(annotDpiRect);
                                // 判断当前矩形 是否在当前显示的矩形区域下， 如果不是则进行翻页
                                if (!rectRange.IntersectsWith(annotDpiRect))
                                {
                                    // Here a visual is created only for off-screen annotations, so
                                    // a visible annotation is selected only if FindPageAnnot
                                    // already had a visual for it.
                                    if (curVisualElement == null)
                                    {
                                        curVisualElement = VisualElement.Create(curAnnot, index);
                                    }
                                    // Only the first off-screen annotation sets the target, so
                                    // later ones do not move the view again.
                                    if (jumpTop == -1)
                                    {
                                        jumpTop = (int)annotDpiRect.Top;
                                        jumpLeft = (int)annotDpiRect.Left;
                                    }
                                }
                            }
                            // The Contains check stops an index listed twice from adding the same
                            // visual twice.
                            if (curVisualElement != null && !selectElementList.Contains(curVisualElement))
                            {
                                selectElementList.Add(curVisualElement);
                            }
                        }
                    }
                }
            }
            if (bValid)
            {
                //清空之前选择的annotation
                this.ClearSelectAnnots(EnableSelectActiveEvent);
                foreach (VisualElement element in selectElementList)
                {
                    element.StatueActive = ActiveStatue.Actived;
                    MultiSelectAnnotList.Add(element);
                    // With multi-select off, only the first collected element is activated and
                    // added.
                    if (!EnableMultiSelectAnnot)
                    {
                        break;
                    }
                }
                //绘制选择效果
                foreach (VisualElement element in MultiSelectAnnotList)
                {
                    // Every selected visual is redrawn between OpenDraw and CloseDraw so its
                    // active state shows at once.
                    element.OpenDraw();
                    element.Draw();
                    element.CloseDraw();
                }
                if (jumpTop != -1)
                {
                    this.SetHorizontalOffset(jumpLeft);
                    this.SetVerticalOffset(jumpTop);
                }
                if (EnableSelectActiveEvent)
                {
                    // Passing null makes the handler build its event from the new
                    // MultiSelectAnnotList.
                    this.InvokeAnnotActiveHandler(null);
                }
                // Returns true for valid input even when no annotation was selected or scrolled
                // to.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Get annotation comment text list
        /// </summary>
        /// <param name="pageIndex">index of page</param>
        /// <param name="currentDoc">pdf document</param>
        /// <returns>Failure return null, otherwise return annotation comment data</returns>
        public List<AnnotHandlerEventArgs> GetAnnotCommentList(int pageIndex, CPDFDocument currentDoc)
        {
            // Null means a bad page index; an empty list means the page is valid but has nothing
            // to report.
            if (pageIndex < 0 || renderViewer == null || pageIndex >= renderViewer.PageElementList.Count)
            {
                return null;
            }
            var pageInfo = renderViewer.PageElementList[pageIndex];
            List<AnnotHandlerEventArgs> annotHandlerEvents = new List<AnnotHandlerEventArgs>();
            // This page comes from the currentDoc argument, not from this.Document; if it is
            // unavailable an empty list is returned.
            CPDFPage page = currentDoc.PageAtIndex(pageIndex, false);
            if (page == null)
            {
                return annotHandlerEvents;
            }
            var annotList = page.GetAnnotations();
            if (annotList != null && annotList.Count > 0)
            {
                foreach (CPDFAnnotation annot in annotList)
                {
                    // Six annotation types are left out: unknown, link, widget, movie, sound and
                    // rich media.
                    if (annot != null && annot.Type != C_ANNOTATION_TYPE.C_ANNOTATION_UNKOWN && annot.Type != C_ANNOTATION_TYPE.C_ANNOTATION_LINK
                          && annot.Type != C_ANNOTATION_TYPE.C_ANNOTATION_WIDGET && annot.Type != C_ANNOTATION_TYPE.C_ANNOTATION_MOVIE
                          && annot.Type != C_ANNOTATION_TYPE.C_ANNOTATION_SOUND && annot.Type != C_ANNOTATION_TYPE.C_ANNOTATION_RICHMEDIA)
                    {
                        var annotEvent = new AnnotHandlerEventArgs();
                        // The index is the annotation's position in the page's annotation list,
                        // the same indexing SelectAnnotation uses.
                        int annotIndex = annotList.IndexOf(annot);
                        VisualElement visual = VisualElement.Create(annot, annotIndex);
                        if (visual != null)
                        {
                            var rect = annot.GetRect();
                            // Points become pixels at the current DPI with no zoom; a left of 72
                            // points becomes 96 at 96 DPI.
                            visual.ClientRect = new RefRect(rect.left / 72f * Helpers.Dpi, rect.top / 72f * Helpers.Dpi, rect.width() / 72f * Helpers.Dpi, rect.height() / 72f * Helpers.Dpi);
                            // The event built by the visual replaces the placeholder created
                            // above, then author, content and time are filled in.
                            annotEvent = visual.GetAnnotEventArgs();
                            annotEvent.Author = annot.GetAuthor();
                            annotEvent.Content = annot.GetContent();
                            annotEvent.CreateTime = annot.GetCreationDate();
                            // When the creation date is empty, the modification date is used
                            // instead.
                            if (annotEvent.CreateTime == string.Empty)
                            {
                                annotEvent.CreateTime = annot.GetModifyDate();
                            }
                            // Only highlight, strikeout, squiggly and underline annotations carry
                            // the marked-up text, which is read through AnnotVisualText.
                            if (visual.AnnotCore.Type == C_ANNOTATION_TYPE.C_ANNOTATION_HIGHLIGHT || visual.AnnotCore.Type == C_ANNOTATION_TYPE.C_ANNOTATION_STRIKEOUT
                                || visual.AnnotCore.Type == C_ANNOTATION_TYPE.C_ANNOTATION_SQUIGGLY || visual.AnnotCore.Type == C_ANNOTATION_TYPE.C_ANNOTATION_UNDERLINE)
                            {
                                annotEvent.MarkupContent = (visual as AnnotVisualText).GetMarkupContent(currentDoc);
                            }
                            annotHandlerEvents.Add(annotEvent);
                        }
                    }
                }
            }
            return annotHandlerEvents;
        }

        internal void SetFormButtonChecked(int pageIndex, CPDFDocument currentDoc,string fieldName, bool isCheck)
        {
            if (pageIndex < 0 || renderViewer == null || pageIndex > renderViewer.PageElementList.Count)
            {
                return;
            }
            CPDFPage page = currentDoc.PageAtIndex(pageIndex, false);
            if (page == null)
            {
                return;
            }
            var annotList = page.GetAnnotations();
            if (annotList != null && annotList.Count > 0)
            {
                foreach (CPDFAnnotation annot in annotList)
                {
                    // Only widget annotations are checked; the field name must match exactly.
                    if (annot != null && annot.Type == C_ANNOTATION_TYPE.C_ANNOTATION_WIDGET)
                    {
                        CPDFWidget widget = (CPDFWidget)annot;
                        if (widget != null)
                        {
                            // Matching radio buttons are reset to their default value and isCheck
                            // is ignored for them.
                            if (widget.WidgeType == C_WIDGET_TYPE.WIDGET_RADIOBUTTON && widget.GetFieldName() == fieldName)
                            {
                                widget.ResetForm();
                            }
                            // Matching checkboxes get the new state, then their appearance stream
                            // is rebuilt so the rendered form shows it.
                            if (widget.WidgeType == C_WIDGET_TYPE.WIDGET_CHECKBOX && widget.GetFieldName() == fieldName)
                            {
                                ((CPDFCheckBoxWidget)widget)?.SetChecked(isCheck);
                                widget.UpdateFormAp();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取后台图像绘制
        /// </summary>
        internal void GetBackgroundImage()
        {
            // The bitmap is cached; callers must set LastRenderImage to null before a new render
            // takes place.
            if (LastRenderImage != null)
                return;

            //把surface当做view上的图像绘制上去
            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap(
                (int)Helpers.GetDpiRelatedNum(this.ViewportWidth),
                (int)Helpers.GetDpiRelatedNum(this.ViewportHeight),
                96.0d,
               96.0d,
                System.Windows.Media.PixelFormats.Pbgra32);
            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();
            // Only page content is rendered here; annotations are drawn later by GetViewImage or
            // UpdateLastViewImage.
            renderViewer.RenderElement(drawingContext, jobTaskList.Job);
            drawingContext.Close();
            //转成位图
            renderTargetBitmap.Render(drawingVisual);
            //获取writerbitmap字节
            var writableBmp = new WriteableBitmap(renderTargetBitmap);
            LastRenderImage = writableBmp;
        }

        /// <summary>
        /// 获取应绘制图像
        /// </summary>
        internal void GetViewImage()
        {
            // Cached like LastRenderImage: this returns at once while LastViewImage is set.
            if (LastViewImage != null)
                return;

            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();
            //白色底色
            drawingContext.DrawRectangle(PageBackgroundBrush, null, ClientRect);
            //对当前视图进行渲染
            if (LastRenderImage != null)
            {
                // The cached page bitmap is reused and its pixel size converted to DIPs; without a
                // cache, pages are rendered directly.
                drawingContext.DrawImage(LastRenderImage, Helpers.GetDpiUnrelatedRect(
                       new Rect(0, 0, (int)LastRenderImage.Width, (int)LastRenderImage.Height)));
            }
            else
            {
                renderViewer.RenderElement(drawingContext, jobTaskList.Job);
            }

            // Annotations are drawn over the pages, so LastViewImage holds both layers.
            renderViewer.RenderAnnot(this, drawingContext, jobTaskList.Job);
            drawingContext.Close();

            //把surface当做view上的图像绘制上去
            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap(
               (int)Helpers.GetDpiRelatedNum(this.ViewportWidth),
                (int)Helpers.GetDpiRelatedNum(this.ViewportHeight),
                96.0d,
               96.0d,
                System.Windows.Media.PixelFormats.Pbgra32);
            //转成位图
            renderTargetBitmap.Render(drawingVisual);
            //获取writerbitmap字节
            LastViewImage = new WriteableBitmap(renderTargetBitmap);
        }

        /// <summary>
        /// 刷新画面的绘制后台,用于修改后刷新
        /// </summary>
        internal void UpdateLastViewImage()
        {
            // Forces a full garbage collection before new bitmaps are allocated.
            GC.Collect();

            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();
            // Needs LastRenderImage to exist already, for example from GetBackgroundImage; unlike
            // GetViewImage, this always rebuilds LastViewImage.
            drawingContext.DrawImage(LastRenderImage, new Rect(0, 0, (int)LastRenderImage.Width, (int)LastRenderImage.Height));
            // Only the annotation layer is drawn again; page content comes from the cached bitmap.
            renderViewer.RenderAnnot(this, drawingContext, jobTaskList.Job);
            drawingContext.Close();

            //把surface当做view上的图像绘制上去
            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap(
               (int)Helpers.GetDpiRelatedNum(this.ViewportWidth),
                (int)Helpers.GetDpiRelatedNum(this.ViewportHeight),
                96.0d,
               96.0d,
                System.Windows.Media.PixelFormats.Pbgra32);
            //转成位图
            renderTargetBitmap.Render(drawingVisual);
            //获取writerbitmap字节
            LastViewImage = new WriteableBitmap(renderTargetBitmap);
        }

        /// <summary>
        /// 触发选择的annotation的事件
        /// </summary>
        internal void InvokeAnnotActiveHandler(AnnotAttribEvent attribEvent = null, bool enableFormNotify = false)
        {
            if (attribEvent == null)
            {
                // With no event passed in, one is built from the current multi-selection.
                attribEvent = AnnotAttribEvent.GetAnnotAttribEvent(MultiSelectAnnotList);
            }
            if (attribEvent != null && attribEvent.pagesViewer == null)
            {
                // The sender viewer is set only if the event does not already name one.
                attribEvent.pagesViewer = this;
            }
            AnnotActiveHandler?.Invoke(this, attribEvent);
        }

        /// <summary>
        /// 触发表单控件点击事件
        /// </summary>
        /// <param name="widgetArgs">表单控件信息</param>
        internal void InvokeWidgetClickHander(WidgetArgs widgetArgs)
        {
            // These forwarding methods raise the public events only when a subscriber is attached.
            WidgetClickHandler?.Invoke(this, widgetArgs);
        }

        /// <summary>
        /// 执行交互指令
        /// </summary>
        /// <param name="cmdArgs">交互指令</param>
        internal void InvokeAnnotCommandHandler(AnnotCommandArgs cmdArgs)
        {
            AnnotCommandHandler?.Invoke(this, cmdArgs);
        }

        /// <summary>
        /// 执行编辑交互指令
        /// </summary>
        /// <param name="editEvents">交互指令</param>
        internal void InvokeAnnotEditHandler(List<AnnotEditEvent> editEvents)
        {
            AnnotEditHandler?.Invoke(this, editEvents);
        }

        internal void InvokePDFEditActiveHandler(PDFEditEvent editArgs)
        {
            PDFEditActiveHandler?.Invoke(this, editArgs);
        }

        internal void InvokePDFEditMultiActiveHandler(List<PDFEditEvent> editArgs)
        {
            PDFEditMultiActiveHandler?.Invoke(this, editArgs);
        }

        /// <summary>
        /// 设置当前裁剪模式
        /// </summary>
        /// <param name="autoCrop">自动裁剪</param>
        /// <param name="pageIndexList">自动裁剪指定页面</param>
        internal void SetCropMode(bool autoCrop, List<int> pageIndexList)
        {
            if (renderViewer != null)
            {
                // Crop settings are only stored on the render viewer; nothing is laid out or
                // redrawn here.
                renderViewer.AutoCrop = autoCrop;
                renderViewer.AutoCropPageList = pageIndexList;
            }
        }

        /// <summary>
        /// redaction 模式绘制hove
        /// </summary>
        internal void DrawAnnotHover(Point mousePoint)
        {
            // The visual under the mouse decides which redaction annotation shows the hover state.
            HitTestResult hittest = VisualTreeHelper.HitTest(this, mousePoint);
            if (hittest != null && hittest.VisualHit is RedactionAnnot)
            {
                RedactionAnnot currentRedaction = hittest.VisualHit as RedactionAnnot;
                // Moving from one redaction to another removes the hover from the old one first.
                if (HoverRedactionAnnot != null && HoverRedactionAnnot != currentRedaction && HoverRedactionAnnot.IsMouseHover)
                {
                    HoverRedactionAnnot.IsMouseHover = false;
                    HoverRedactionAnnot.OpenDraw();
                    HoverRedactionAnnot.Draw();
                    HoverRedactionAnnot.CloseDraw();
                }
                HoverRedactionAnnot = currentRedaction;
                // The annotation is redrawn only when its hover state changes, so redraws do not
                // repeat while the mouse stays on it.
                if (!HoverRedactionAnnot.IsMouseHover)
                {
                    HoverRedactionAnnot.IsMouseHover = true;
                    HoverRedactionAnnot.OpenDraw();
                    HoverRedactionAnnot.Draw();
                    HoverRedactionAnnot.CloseDraw();
                }
            }
            else if (HoverRedactionAnnot != null)
            {
                // When the mouse leaves all redactions, the last hovered one is cleared and
                // forgotten.
                HoverRedactionAnnot.IsMouseHover = false;
                HoverRedactionAnnot.OpenDraw();
                HoverRedactionAnnot.Draw();
                HoverRedactionAnnot.CloseDraw();
                HoverRedactionAnnot = null;
            }
        }

        /// <summary>
        /// 获取选择的文本
        /// </summary>
        internal string GetSelectedText()
        {
            if (this.selectTextInfo != null)
            {
                StringBuilder selectString = new StringBuilder();
                // Page texts are joined in the dictionary's key order with no separator between
                // pages.
                foreach (int pageIndex in this.selectTextInfo.PageSelectText.Keys)
                {
                    if (this.selectTextInfo.PageSelectText[pageIndex] != string.Empty)
                    {
                        selectString.Append(this.selectTextInfo.PageSelectText[pageIndex]);
                    }
                }
                // Text is returned only if the document permits copying; otherwise the result is
                // empty.
                if (selectString.Length > 0 && this.Document != null && this.Document.GetPermissionsInfo().AllowsCopying)
                {
                    return selectString.ToString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// reset Form field value to default 
        /// </summary>
        /// <param name="pageList">specific field by page number</param> 
        internal bool ResetForm(List<int> pageList)
        {
            bool hasReset = false;
            if (this.Document != null)
            {
                // A null or empty page list means every page in the document.
                if (pageList == null || pageList.Count == 0)
                {
                    pageList = new List<int>();
                    for (int i = 0; i < this.Document.PageCount; i++)
                    {
                        pageList.Add(i);
                    }
                }
                foreach (int pageIndex in pageList)
                {
                    // Pages that come back null are skipped and the rest are still processed.
                    CPDFPage currentPDFPage = this.Document.PageAtIndex(pageIndex, false);
                    if (currentPDFPage == null)
                    {
                        continue;
                    }
                    List<CPDFAnnotation> annotList = currentPDFPage.GetAnnotations();
                    if (annotList != null && annotList.Count > 0)
                    {
                        foreach (CPDFAnnotation annot in annotList)
                        {
                            if (annot != null && annot.Type == C_ANNOTATION_TYPE.C_ANNOTATION_WIDGET)
                            {
                                CPDFWidget widget = (CPDFWidget)annot;
                                if (widget != null)
                                {
                                    widget.ResetForm();
                                    // Set when any widget is reset, even if its value was already
                                    // the default.
                                    hasReset = true;
                                }
                            }
                        }
                    }
                }
                if (hasReset && this.UndoManager != null)
                {
                    // CanSave marks the document as changed so it can be saved after the reset.
                    this.UndoManager.CanSave = true;
                }
            }
            return hasReset;
        }

        public void JumpEditingLoction(CEditingLocation editingLocation,bool isSelectRanage)
        {
            // Only the first selected edit item is used, and only when it is a text edit.
            if(this.MultiSelectEditList != null && this.MultiSelectEditList.Count> 0) {
                var editVisual = this.MultiSelectEditList[0];
                if(editVisual != null && editVisual.EditType == CPDFEditType.EditText) {
                    (editVisual as TextEditVisual)?.JumpEditingLoction(editingLocation,isSelectRanage);
                }
            }
        }

        /// <summary>
        /// 移动选中的编辑区域
        /// </summary>
        /// <param name="moveOffset">移动偏移</param>
        /// <param name="timeCheck">是否限制移动频率</param>
        internal void MoveEditArea(Point moveOffset, bool timeCheck)
        {
            // With timeCheck, calls less than 30 ms after the last move are dropped to limit how
            // often moves run.
            if (timeCheck && (DateTime.Now - LastMoveTime).TotalMilliseconds < 30)
            {
                return;
            }
            if (this.MultiSelectEditList != null && this.MultiSelectEditList.Count > 0)
            {
                if (Math.Abs(moveOffset.X) < 1 && Math.Abs(moveOffset.Y) < 1)
                {
                    // Moves under one unit on both axes are ignored and do not update
                    // LastMoveTime.
                    return;
                }
                //计算所有选中区域的外接矩形
                double boundLeft = 0;
                double boundTop = 0;
                double boundRight = 0;
                double boundBottom = 0;
                bool hasBound = false;
                foreach (BaseEditVisual editVisual in this.MultiSelectEditList)
                {
                    if (!hasBound)
                    {
                        boundLeft = editVisual.PaintRect.Left;
                        boundTop = editVisual.PaintRect.Top;
                        boundRight = editVisual.PaintRect.Right;
                        boundBottom = editVisual.PaintRect.Bottom;
                        hasBound = true;
                    }
                    else
                    {
                        boundLeft = Math.Min(boundLeft, editVisual.PaintRect.Left);
                        boundTop = Math.Min(boundTop, editVisual.PaintRect.Top);
                        boundRight = Math.Max(boundRight, editVisual.PaintRect.Right);
                        boundBottom = Math.Max(boundBottom, editVisual.PaintRect.Bottom);
                    }
                }
                // The DIP offset is turned into device pixels to match the paint rects.
                Point dpiOffset = Helpers.GetDpiRelatedPoint(moveOffset);
                Rect boundRect = new Rect(boundLeft, boundTop, boundRight - boundLeft, boundBottom - boundTop);
                // One delta is worked out for the whole box, using the first visual's paint
                // offset, and every item gets that same delta.
                Point moveDelta = CalcMoveEditBound(boundRect, dpiOffset, this.MultiSelectEditList[0].PaintOffset, 0);
                UndoHistoryItemGroup historyGroup = new UndoHistoryItemGroup();
                Rect changedRect = Rect.Empty;
                foreach (BaseEditVisual editVisual in this.MultiSelectEditList)
                {
                    if (moveDelta.X != 0 || moveDelta.Y != 0)
                    {
                        editVisual.OffsetPos = moveDelta;
                        editVisual.ControlPointIndex = 9;
                        bool isChanged;
                        // A single item saves through SaveChange; several items use
                        // SaveMultiMovedChange, which also reports the moved area.
                        if (this.MultiSelectEditList.Count == 1)
                        {
                            isChanged = editVisual.SaveChange(ZoomFactor);
                        }
                        else
                        {
                            isChanged = editVisual.SaveMultiMovedChange(ZoomFactor, out Rect movedRect);
                            // Union with an empty rect gives the other rect, so the first moved
                            // area starts the dirty region.
                            changedRect.Union(movedRect);
                        }
                        if (isChanged)
                        {
                            UndoHistoryItem historyItem = editVisual.AddHistoryChange();
                            if (historyItem != null)
                            {
                                historyGroup.HistoryItemList.Add(historyItem);
                            }
                        }
                    }
                }
                // All items' undo entries go into one group, so one undo puts the whole selection
                // back.
                if (historyGroup.HistoryItemList.Count > 0)
                {
                    this.UndoManager?.AddChange(historyGroup);
                }
                if (!changedRect.IsEmpty && changedRect.Width > 0 && changedRect.Height > 0)
                {
                    BaseEditVisual firstVisual = this.MultiSelectEditList[0];
                    // The dirty region is in points; at 96 DPI and zoom 2, a left of 72 points
                    // becomes 192 pixels.
                    Rect paintRect = new Rect(changedRect.Left / 72d * Helpers.Dpi * ZoomFactor, changedRect.Top / 72d * Helpers.Dpi * ZoomFactor,
                                               changedRect.Width / 72d * Helpers.Dpi * ZoomFactor, changedRect.Height / 72d * Helpers.Dpi * ZoomFactor);
                    // The first visual repaints the combined changed area for the whole group.
                    firstVisual.PaintChange(paintRect, paintRect);
                }
                PDFEditMultiSelectProcess();
            }
            // Time is recorded after any move that passes the early checks, including one whose
            // clamped delta was zero.
            LastMoveTime = DateTime.Now;
        }

        #endregion

    }
}
