/*
 * Tracks which embedded images on PDF pages are selected or hovered in a viewer, and paints
 * highlight boxes for them over rendered pages. Mouse handlers call a shared hit test. It fetches
 * the page's image rectangles, finds the first one under the pointer and updates either a per-page
 * selection dictionary or a single hover item; the boolean it returns tells the caller to repaint.
 * Draw reads that shared state on each render frame and converts stored page rectangles to screen
 * space, correcting for any page rotation made after the image was picked. Selection changes that
 * are not hovers are broadcast as cloned snapshots through the viewer's sync event.
 * GetSelectedImages turns the selection, or the editor's multi-selection in edit mode, into
 * bitmaps grouped by page.
 */
using GalleFen.PDFAnnotation;
using GalleFen.PDFDocument;
using GalleFen.PDFPage;
using GalleFen.PDFPage.Edit;
using MiveVo.AnnotEvent;
using MiveVo.PdfViewer;
using System;
using System.Collections.Generic;
using Bitmap = System.Drawing.Bitmap;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace MiveVo
{
    /// <summary>
    /// Selection lives in PageImageDict and hover in HoverImageItem, and the two are kept apart, so
    /// a hovered image is outlined but neither counted by GetSelectImageCount nor returned by
    /// GetSelectedImages.
    /// </summary>
    class ImageSelectHelper
    {
        /// <summary>
        /// Supplies the document, zoom factor, mouse button state and edit-mode data for hit tests,
        /// and raises the sync events; when it is null the hit tests return false without changing
        /// anything.
        /// </summary>
        private PagesViewer PageViewer { get; set; }

        /// <summary>
        /// Outline used only for the hover box, which is drawn with no fill.
        /// </summary>
        public Pen BorderPen { get; set; } = new Pen(new SolidColorBrush(Color.FromRgb(70, 130, 180)), 1);

        /// <summary>
        /// Fill used only for selected images; an alpha of 70 out of 255 keeps the page content
        /// visible underneath.
        /// </summary>
        public SolidColorBrush BackgroundBrush { get; set; } = new SolidColorBrush(Color.FromArgb(70, 70, 130, 180));

        /// <summary>
        /// Selection keyed by page index. AddPageImageItem keeps ImageIndex values unique within a
        /// page, and a page emptied by Ctrl-click removal keeps its key with an empty list.
        /// </summary>
        Dictionary<int, List<PageImageItem>> PageImageDict = new Dictionary<int, List<PageImageItem>>();

        /// <summary>
        /// Image under the pointer during mouse moves; at most one exists, and it is cleared
        /// whenever a click hits an image or the pointer leaves every image.
        /// </summary>
        private PageImageItem HoverImageItem = null;

        public ImageSelectHelper(PagesViewer pageViewer)
        {
            this.PageViewer = pageViewer;
        }

        /// <summary>
        /// 添加一个图片选中记录
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="paintRect">实际绘制的区域，基于96dpi,相对于页面区域</param>
        /// <param name="pageRotate">页面旋转值</param>
        /// <param name="ImageIndex">文档中的图片索引</param>
        private bool AddPageImageItem(int pageIndex, Rect paintRect, int pageRotate, int ImageIndex)
        {
            // Returns true only when an item was actually added, so clicking an already selected
            // image reports no repaint.
            bool repaint = false;
            if (PageImageDict.ContainsKey(pageIndex) && PageImageDict[pageIndex] != null)
            {
                List<PageImageItem> list = PageImageDict[pageIndex];
                if (!ContainImageItem(pageIndex, ImageIndex))
                {
                    PageImageItem item = new PageImageItem() { PageIndex = pageIndex, PaintRect = paintRect, PageRotate = pageRotate, ImageIndex = ImageIndex };
                    list.Add(item);
                    repaint = true;
                }
            }
            else
            {
                // The first selection on a page, including right after ClearImageItem emptied the
                // dictionary, always adds, which is why single-select clicks report true.
                List<PageImageItem> list = new List<PageImageItem>();
                PageImageItem item = new PageImageItem() { PageIndex = pageIndex, PaintRect = paintRect, PageRotate = pageRotate, ImageIndex = ImageIndex };
                list.Add(item);
                PageImageDict.Add(pageIndex, list);
                repaint = true;
            }

            return repaint;
        }

        /// <summary>
        /// 判断是否存在图片选择
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="ImageIndex"></param>
        /// <returns></returns>
        private bool ContainImageItem(int pageIndex, int ImageIndex)
        {
            bool found = false;
            if (PageImageDict != null && PageImageDict.ContainsKey(pageIndex))
            {
                List<PageImageItem> list = PageImageDict[pageIndex];
                if (list != null)
                {
                    // Matches on ImageIndex only; the page is fixed by the dictionary key and the
                    // rectangle is not compared.
                    if (list.Count > 0 && list.Where(x => x.ImageIndex == ImageIndex).Count() > 0)
                    {
                        found = true;
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// 删除图片选择
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="ImageIndex"></param>
        /// <returns></returns>
        private bool RemoveImageItem(int pageIndex, int ImageIndex)
        {
            bool removed = false;
            if (PageImageDict.ContainsKey(pageIndex) && PageImageDict[pageIndex] != null)
            {
                List<PageImageItem> list = PageImageDict[pageIndex];
                if (list.Count > 0)
                {
                    // Copied with ToList before removing, because removing from the list while
                    // enumerating the Where query would invalidate the enumerator.
                    List<PageImageItem> rlist = list.Where(x => x.ImageIndex == ImageIndex).ToList();
                    if (rlist.Count > 0)
                    {
                        removed = true;
                    }
                    foreach (PageImageItem item in rlist)
                    {
                        list.Remove(item);
                    }
                }
            }

            return removed;
        }
        /// <summary>
        /// 清除图片选择
        /// </summary>
        public bool ClearImageItem()
        {
            // Returns true only if some page had an entry; the hover is reset either way, so a
            // call that only dropped a hover gets false.
            bool sucess = false;
            if (PageImageDict.Count > 0)
            {
                PageImageDict.Clear();
                sucess = true;
            }
            HoverImageItem = null;
            return sucess;
        }

        /// <summary>
        /// 绘制选中的图片高亮效果
        /// </summary>
        /// <param name="dc"></param>
        /// <param name="renderJob"></param>
        public void Draw(DrawingContext dc, RenderFrame renderJob)
        {
            //绘制图片选中等仅在指定页面上绘制，整个范围内遍历 
            foreach (var job in renderJob.Job)
            {
                foreach (var paintRange in job.RenderTaskList)
                {
                    // Selections are drawn before the hover box, so the hover outline sits on top
                    // of a selected image's fill.
                    if (PageImageDict.ContainsKey(paintRange.PageIndex))
                    {
                        foreach (var selectItem in PageImageDict[paintRange.PageIndex])
                        {
                            DrawItem(selectItem, paintRange, renderJob, dc, false);
                        }
                    }
                    if (this.HoverImageItem != null && this.HoverImageItem.PageIndex == paintRange.PageIndex)
                    {
                        DrawItem(this.HoverImageItem, paintRange, renderJob, dc, true);
                    }
                }
            }
        }

        /// <summary>
        /// 绘制选中图片的高亮效果
        /// </summary>
        /// <param name="SelectItem">选中的图片实体数据</param>
        /// <param name="PaintRange">绘图所在页信息</param>
        /// <param name="renderJob">绘图所在帧信息</param>
        /// <param name="dc">画布</param>
        private void DrawItem(PageImageItem SelectItem, RangeRect PaintRange, RenderFrame renderJob, DrawingContext dc, bool isHover)
        {
            // Starts from the rectangle captured at selection time; it is used as is when
            // renderJob.Doc is null, the page cannot be fetched, or the rotation has not changed
            // since capture.
            Rect tRect = SelectItem.PaintRect;
            PageElement pageElem = PaintRange.RenderPage;//当前页面信息
            if (renderJob.Doc != null)
            {
                var cPage = renderJob.Doc.PageAtIndex(PaintRange.PageIndex, true);
                if (cPage != null)
                {
                    int pageRotate = cPage.Rotation;
                    // Difference in rotation steps. The multiplications by 90 below treat rotation
                    // values as quarter turns, so a page captured at 0 and now at 1 gives rotate =
                    // 1, a 90 degree turn.
                    int rotate = pageRotate - SelectItem.PageRotate;
                    //当前文档中页面旋转值与选中时页面旋转值有变化
                    if (rotate != 0)
                    {
                        //计算原始选中文本时的页面尺寸
                        Size t_pageSize = Helpers.GetDpiUnrelatedSize(pageElem.PageSize);
                        //使用矩阵对象进行偏移，计算页面宽高偏移量
                        Matrix transMat = new Matrix();
                        // Turning the current page box back by the rotation difference and taking
                        // its bounds gives the size at capture time; with an 800 by 600 box and
                        // rotate = 1, the bounds become 600 by 800.
                        transMat.RotateAt(-rotate * 90, t_pageSize.Width / 2, t_pageSize.Height / 2);
                        Rect t_page_bounds = new Rect(0, 0, t_pageSize.Width, t_pageSize.Height);
                        t_page_bounds.Transform(transMat);

                        //生成偏移当前页面旋转值的操作矩阵
                        //因为上文获取的页面偏移值是基于96.0dpi的，而mat旋转的基于72.0dpi，因此要进行单位转换
                        transMat = new Matrix();
                        // Scales by 72/96 and rotates forward about the centre of the captured
                        // page; continuing the example, 600 by 800 becomes 450 by 600, centred at
                        // (225, 300).
                        transMat.RotateAt(rotate * 90, t_page_bounds.Width / 96 * 72 / 2, t_page_bounds.Height / 96 * 72 / 2);
                        t_page_bounds = new Rect(0, 0, t_page_bounds.Width / 96.0 * 72, t_page_bounds.Height / 96.0 * 72);
                        // Rotating the captured page box with the same matrix gives its new
                        // bounds. Turning 450 by 600 by 90 degrees about (225, 300) puts the
                        // corner at (-75, 75), and subtracting that corner below moves the rotated
                        // rectangle back to the page origin.
                        tRect.Transform(transMat);
                        t_page_bounds.Transform(transMat);//Rect的Transform只会移动座标，不会改变宽高
                        //将原始页面（以及原始选中区域）移动到当前页面旋转值后的位置（应用水平和垂直滚动条偏移）
                        tRect = new Rect(tRect.Left - t_page_bounds.Left, tRect.Top - t_page_bounds.Top, tRect.Width, tRect.Height);
                    }
                }
            }
            Rect dispPageRect = PaintRange.PaintBorder;
            // Divides by 72, multiplies by zoom and Helpers.Dpi, then removes the zoomed crop
            // offset; for example, zoom 1.5, Dpi 96, CropLeft 0 and Left 72 give X = 72/72*1.5*96
            // = 144.
            Rect textRect = new Rect(tRect.Left / 72.0 * renderJob.ZoomFactor * Helpers.Dpi - pageElem.CropLeft * renderJob.ZoomFactor,
                tRect.Top / 72.0 * renderJob.ZoomFactor * Helpers.Dpi - pageElem.CropTop * renderJob.ZoomFactor,
                tRect.Width / 72.0 * renderJob.ZoomFactor * Helpers.Dpi, tRect.Height / 72.0 * renderJob.ZoomFactor * Helpers.Dpi);
            // Shifts from page-relative to view coordinates using where the page is painted in
            // this frame.
            textRect.X = textRect.X + dispPageRect.X;
            textRect.Y = textRect.Y + dispPageRect.Y;

            //绘制选取框（限制在需要绘制的页面中）
            RectangleGeometry rg = new RectangleGeometry();
            // The clip is pushed before drawing and popped right after; each PushClip needs its
            // Pop, or later drawing in the same context stays clipped.
            rg.Rect = Helpers.GetDpiUnrelatedRect(PaintRange.PaintBorder);
            dc.PushClip(rg);//限制绘制区域防止绘制干扰到其他页面
            // Hover gets an outline only and selection a fill only, so both can show on the same
            // image.
            if (isHover)
            {
                dc.DrawRectangle(null, this.BorderPen, Helpers.GetDpiUnrelatedRect(textRect));
            }
            else
            {
                dc.DrawRectangle(this.BackgroundBrush, null, Helpers.GetDpiUnrelatedRect(textRect));
            }
            dc.Pop();

        }


        /// <summary>
        /// 检查当前坐标是否在选择的图片范围之外，如果是的话，取消选择。
        /// </summary>
        /// <returns>true:需要刷新界面以绘制新的图片选择</returns>
        private bool ProcessSelectImageAtPos(Point pagePoint, int pageIndex, bool isHover)
        {
            // Hit test shared by mouse down and mouse move; isHover decides whether a hit changes
            // the hover item or the selection.
            bool repaint = false;
            if (PageViewer == null || PageViewer.Document == null)
            {
                return repaint;
            }
            //获取实际视图坐标（消除缩放值，进而消除界面上滚动条值，以绑定到具体页上点的位置）
            Point p = Helpers.GetRawPoint(new Point(pagePoint.X / PageViewer.ZoomFactor, pagePoint.Y / PageViewer.ZoomFactor));

            // Rectangles come back in the page's image order, and the list position i is stored as
            // ImageIndex; GetSelectedImages later passes that position to GetImgBitmap.
            var cPage = PageViewer.Document.PageAtIndex(pageIndex, true);
            //获取当前鼠标坐标在该页面中是否查找到图片
            List<Rect> rects = cPage.GetImgSelection(false).GetImageRects();
            bool found = false;
            for(int i = 0;i < rects.Count;i++)
            {
                Rect rect = rects[i];
                // The first rectangle containing the point wins, so an image later in the list
                // that overlaps it can't be hit at that spot.
                if (rect.Contains(p))
                {
                    found = true;
                    if (isHover)
                    {
                        //判断是否是同一个
                        if (HoverImageItem != null && HoverImageItem.PageIndex == pageIndex && HoverImageItem.ImageIndex == i)
                        { 
                            // Same image as the current hover: repaint stays false, so small mouse
                            // moves over one image cause no redraw.
                            break;
                        }
                        HoverImageItem = new PageImageItem() { PageIndex = pageIndex, PaintRect = rect, PageRotate = cPage.Rotation, ImageIndex = i };
                        repaint = true;
                        break;
                    }

                    // With Ctrl held, a click toggles the image: a selected one is removed and an
                    // unselected one is added.
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        //多选逻辑
                        if (ContainImageItem(pageIndex, i))
                        {//找到后，删除已选记录
                            repaint = RemoveImageItem(pageIndex, i);
                        }
                        else
                        {
                            // Multi-selection stays on one page: a Ctrl-add on a page with no key,
                            // while other pages have keys, drops the old selection first. A page
                            // key left with an empty list still counts as present here.
                            if (PageImageDict != null && PageImageDict.Count > 0 && !PageImageDict.Keys.Contains(pageIndex))
                            {
                                //多页之间的选择，先清空之前的选择记录
                                ClearImageItem();
                            }
                            //添加新的记录
                            repaint = AddPageImageItem(pageIndex, rect, cPage.Rotation, i);
                        }
                    }
                    else
                    {
                        //单选逻辑
                        //先清空以前的选择记录
                        ClearImageItem();
                        //添加新的记录
                        repaint = AddPageImageItem(pageIndex, rect, cPage.Rotation, i);
                    }
                    // A click that hits an image also drops any hover box.
                    this.HoverImageItem = null;
                    break;
                }
            }
            // Pointer over no image: remove the hover box and ask for a repaint.
            if (!found && this.HoverImageItem != null)
            {
                this.HoverImageItem = null;
                repaint = true;
            }
            //监听是否在页面区域单击，单击后清除选择
            if (!found && PageViewer.mouseLBtnPressed && PageImageDict != null && PageImageDict.Count > 0)
            {
                //清除选择
                ClearImageItem();
                // A left-button press over no image clears the whole selection. This also runs in
                // hover calls, because it reads the viewer's pressed flag rather than isHover.
                repaint = true;
            }
            if (repaint && !isHover)
            {
                // Only non-hover changes are broadcast, so hover movement never raises sync
                // events.
                SyncChange();
            }

            return repaint;
        }

        /// <summary>
        /// 发送图片变化同步消息
        /// </summary>
        private void SyncChange()
        {
            if (PageViewer != null)
            {
                AnnotSyncEvent evt = new AnnotSyncEvent();
                // Each item is cloned into new lists, so receivers can't alter this helper's
                // selection and later changes here don't reach their copy.
                Dictionary<int, List<PageImageItem>> dict = PageImageDict.ToDictionary(x => x.Key, x => x.Value.Select(y => y.Clone()).ToList());
                evt.PageImageDict = dict;
                PageViewer.InvokeAnnotSyncChanged(evt);
            }
        }

        internal void SetPageImageDict(Dictionary<int, List<PageImageItem>> newDict)
        {
            // The given dictionary is stored by reference, not copied, so caller and helper share
            // it afterwards; the hover item is left as it was.
            this.PageImageDict = newDict;
            if (newDict == null)
            {
                // A null argument becomes an empty dictionary, so lookups such as ContainsKey in
                // Draw never meet null.
                this.PageImageDict = new Dictionary<int, List<PageImageItem>>();
            }
        }

        /// <summary>
        /// 鼠标左键按下进行选择
        /// </summary>
        /// <param name="pagePoint"></param>
        /// <param name="pageIndex"></param>
        /// <returns> true:需要刷新界面以绘制新的图片选择</returns>
        public bool ProcessMouseDownForSelectImage(Point pagePoint, int pageIndex)
        {
            return ProcessSelectImageAtPos(pagePoint, pageIndex, false);
        }

        /// <summary>
        /// 鼠标移动过程中进行hover
        /// </summary>
        /// <param name="pagePoint"></param>
        /// <param name="pageIndex"></param>
        /// <returns> true:需要刷新界面以绘制新的图片选择</returns>
        public bool ProcessMouseMoveForSelectImage(Point pagePoint, int pageIndex)
        {
            // Moves only change the hover item, unless the viewer reports the left button pressed
            // over no image; then the selection is cleared as well.
            return ProcessSelectImageAtPos(pagePoint, pageIndex, true);
        }

        /// <summary>
        /// 判断鼠标是否位于图片上，若是则选中该图片
        /// </summary>
        /// <param name="pagePoint"></param>
        /// <param name="pageIndex"></param>
        /// <param name="repaint">true:需要刷新界面以绘制新的图片选择</param>
        /// <returns>true表示鼠标位于图片上</returns>
        public bool IsMouseOnImageItem(Point pagePoint, int pageIndex, out bool repaint)
        {
            // Unlike the click path, Ctrl is ignored, and an image that is already selected leaves
            // the whole selection as is, so a multi-selection survives when the pointer is on one
            // of its images.
            bool onImage = false;
            repaint = false;
            if (PageViewer == null || PageViewer.Document == null)
            {
                return repaint;
            }
            Point p = Helpers.GetRawPoint(new Point(pagePoint.X / PageViewer.ZoomFactor, pagePoint.Y / PageViewer.ZoomFactor));

            var cPage = PageViewer.Document.PageAtIndex(pageIndex, true);
            List<Rect> rects = cPage.GetImgSelection(false).GetImageRects();
            bool found = false;
            for (int i = 0; i < rects.Count; i++)
            {
                Rect rect = rects[i];
                if (rect.Contains(p))
                {
                    found = true;
                    onImage = true;
                    // Only an unselected image replaces the selection; for a selected one
                    // AddPageImageItem returns false, so nothing is synced.
                    if (!ContainImageItem(pageIndex, i))
                    {
                        ClearImageItem();
                    }
                    repaint = AddPageImageItem(pageIndex, rect, cPage.Rotation, i);
                    this.HoverImageItem = null;
                    break;
                }
            }
            // Sync runs before the hover check, so a repaint caused only by dropping the hover box
            // is not broadcast.
            if (repaint)
            {
                SyncChange();
            }
            if (!found && this.HoverImageItem != null)
            {
                this.HoverImageItem = null;
                repaint = true;
            }
            // The return value reports the hit; whether to redraw comes back through repaint.
            return onImage;
        }

        /// <summary>
        /// 查看选中的图片
        /// </summary>
        /// <param name="pageViewer"></param>
        /// <returns>选中图片的集合，key为图片所在页，value为图片的Bitmap对象集合</returns>
        public Dictionary<int, List<Bitmap>> GetSelectedImages(PagesViewer pageViewer)
        {
            Dictionary<int, List<Bitmap>> dict = new Dictionary<int, List<Bitmap>>();
            // The parameter decides the mode, but the edit list is read from this helper's own
            // viewer; if that viewer is not in edit mode, the result is empty.
            if (pageViewer != null && pageViewer.MouseMode == MouseModes.PDFEdit)
            {
                if (this.PageViewer == null || this.PageViewer.MouseMode != MouseModes.PDFEdit || this.PageViewer.MultiSelectEditList == null)
                {
                    return dict;
                }

                foreach (BaseEditVisual item in PageViewer.MultiSelectEditList)
                {
                    // Only image edits that have an image area contribute, keyed by the edit's own
                    // page index; other edits are skipped.
                    if (item.EditType == CPDFEditType.EditImage)
                    {
                        ImageEditVisual imgEdit = item as ImageEditVisual;
                        CPDFEditImageArea ImgArea = null;
                        if (imgEdit != null && imgEdit.RawData != null)
                        {
                            ImgArea = imgEdit.RawData.EditArea as CPDFEditImageArea;
                        }
                        if (ImgArea != null)
                        {
                            if (!dict.ContainsKey(imgEdit.PageIndex))
                            {
                                dict[imgEdit.PageIndex]
                                    = new List<Bitmap>();
                            }
                            dict[imgEdit.PageIndex].Add(ImgArea.GetBitmapImage());
                        }
                    }
                }
                return dict;
            }
            // Outside edit mode, each selected image is fetched again by its stored index from the
            // parameter viewer's document, in the order it was selected.
            if (this.PageImageDict != null && this.PageImageDict.Count > 0)
            {


                foreach (int key in this.PageImageDict.Keys)
                {
                    List<PageImageItem> list = PageImageDict[key];
                    CPDFImgSelection imgS = pageViewer.Document.PageAtIndex(key, true).GetImgSelection(false);
                    List<Bitmap> images = new List<Bitmap>();
                    foreach (var item in list)
                    {
                        images.Add(imgS.GetImgBitmap(item.ImageIndex));
                    }
                    dict[key] = images;

                }
            }
            return dict;
        }
        public int GetSelectImageCount()
        {
            // Counts stored selections across pages; a page left with an empty list after
            // Ctrl-removal adds zero.
            int count = 0;
            if (this.PageImageDict != null && this.PageImageDict.Count > 0)
            {
                foreach (int key in this.PageImageDict.Keys)
                {
                    List<PageImageItem> list = PageImageDict[key];
                    count += list.Count;
                }
            }
            return count;
        }
    }

    /// <summary>
    /// One selected or hovered image: its page, its position in the page's image list, the
    /// rectangle captured at that moment, and the page rotation then, which DrawItem compares
    /// against the current rotation.
    /// </summary>
    class PageImageItem
    {
        /// <summary>
        /// 图片所在页码
        /// </summary>
        public int PageIndex;
        /// <summary>
        /// 实际绘制的区域，基于96dpi，x,y是相对于本页的坐标
        /// </summary>
        public Rect PaintRect;
        /// <summary>
        /// 页面旋转信息，用于在旋转时候进行绘制计算
        /// </summary>
        public int PageRotate;
        /// <summary>
        /// 文档中图片的索引，用于提取图片信息
        /// </summary>
        public int ImageIndex;

        /// <summary>
        /// Copies all four fields; Rect is a value type, so the copy shares nothing with the
        /// source.
        /// </summary>
        public PageImageItem Clone()
        {
            PageImageItem item = new PageImageItem()
            {
                PageIndex = this.PageIndex,
                PaintRect = this.PaintRect,
                PageRotate = this.PageRotate,
                ImageIndex = this.ImageIndex
            };
            return item;
        }
    }
}
