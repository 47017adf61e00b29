/*
 * Holds one or more PageElement objects laid out side by side in a single row and prepares them
 * for slice rendering. AddElement creates the pages, ArrangePagePosition places them from this
 * row's Left and Top at a zoom, and SetChildVisibleRange then uses those positions to attach a
 * RangeRect to each page that overlaps the view. ArrangePagePosition must therefore run before
 * SetChildVisibleRange for the same zoom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace MiveVo
{
    /// <summary>
    /// Handling page slice rendering
    /// </summary>
    internal class VirtualElement
    {
        /// <summary>
        /// Element framecheight
        /// </summary>
        public int ShowHeight;

        /// <summary>
        /// Element framecwidth
        /// </summary>
        public int ShowWidth;

        /// <summary>
        /// Element top
        /// </summary>
        public long Top;

        /// <summary>
        /// Element left
        /// </summary>
		public int Left;

        /// <summary>
        /// Element render number
        /// </summary>
        public int RenderIndex;

        /// <summary>
        /// Content
        /// </summary>
        public List<PageElement> Content = new List<PageElement>();

        /// <summary>
        /// Page size info
        /// </summary>
        public Size RawPageSize
        {
            get
            {
                // Widths add up because pages sit side by side, and the height is the tallest
                // page; Max throws InvalidOperationException when Content is empty.
                double width = Content.Sum(x => x.PageSize.Width);
                double height = Content.Max(x => x.PageSize.Height);
                return new Size(width, height);
            }
        }

        /// <summary>
        /// Page count in view
        /// </summary>
		public int Count
        {
            get
            {
                return Content.Count;
            }
        }

        /// <summary>
        /// Add a new page to view.
        /// </summary>
        /// <param name="PageIndex">The index of page. </param>
        /// <param name="pageRect">The page size.</param>
        /// <returns></returns>
        public PageElement AddElement(int PageIndex, Rect pageRect)
        {
            // The page rect's Left and Top become the crop offsets, truncated to int, and its size
            // becomes the unscaled page size.
            PageElement Item = new PageElement
            {
                PageIndex = PageIndex,
                PageSize = new Size(pageRect.Width, pageRect.Height),
                CropLeft = (int)pageRect.Left,
                CropTop = (int)pageRect.Top
            };
            Content.Add(Item);
            return Item;
        }

        /// <summary>
        /// Preset pages position before render
        /// </summary>
        public void ArrangePagePosition(int Padding, double CurrentZoom)
        {
            for (int i = 0; i < Count; i++)
            {
                // The gap grows with position: with Padding 10 and 500-wide pages at zoom 1, pages
                // start at 0, 510 and 1030.
                Content[i].Left = i == 0 ? Left : Content[i - 1].Left + (int)(Content[i - 1].PageSize.Width * CurrentZoom) + i * Padding;
                Content[i].Top = Top;
            }
        }

        /// <summary>
        /// Calculate child frame
        /// </summary>
        /// <param name="CurrentZoom">Zoomfactor</param>
        /// <param name="ViewRect">View rect</param>
		public void SetChildVisibleRange(double CurrentZoom, Rect ViewRect, PdfViewer.PagesViewer pageViewer)
        {
            for (int i = 0; i < Content.Count; i++)
            {
                PageElement item = Content[i];
                // RenderTask is reset first, so pages outside the view end with none.
                item.RenderTask = null;
                Rect pageRect = item.GetViewRect(CurrentZoom);
                pageRect.Intersect(ViewRect);

                // Only an overlap with positive area gets a render task.
                if (!pageRect.IsEmpty && pageRect.Width > 0 && pageRect.Height > 0)
                {
                    // The range is in page-pixel space, shifted by the scaled crop offset; an
                    // overlap starting 100 px into the page with CropLeft 10 at zoom 2 gives a
                    // left of 120.
                    RangeRect Range = new RangeRect
                    {
                        RectRange = new Rect(
                            (int)(pageRect.Left - item.Left + (item.CropLeft * CurrentZoom)),
                            (int)(pageRect.Top - item.Top + (item.CropTop * CurrentZoom)),
                            (int)(pageRect.Width),
                            (int)(pageRect.Height)),
                        RenderPage = item,
                        PageIndex = item.PageIndex,
                        PageViewer = pageViewer
                    };
                    // PaintRange is the same overlap in layout coordinates, truncated to int.
                    Range.PaintRange = new Rect((int)(pageRect.Left), (int)(pageRect.Top),
                                            (int)(pageRect.Width), (int)pageRect.Height);
                    // PaintBorder is the whole scaled page positioned relative to the view's
                    // top-left corner.
                    Range.PaintBorder = new Rect(
                        (item.Left - ViewRect.Left),
                        (item.Top - ViewRect.Top),
                        (int)(item.PageSize.Width * CurrentZoom),
                        (int)(item.PageSize.Height * CurrentZoom));
                    // OutBorder extends PaintBorder by one pixel on every side.
                    Range.OutBorder = new Rect(Range.PaintBorder.Left - 1, Range.PaintBorder.Top - 1, Range.PaintBorder.Width + 2, Range.PaintBorder.Height + 2);
                    item.VisibleRect = Range.RectRange;
                    item.RenderTask = Range;
                }
            }
        }

        /// <summary>
        /// Get page element with index
        /// </summary>
        /// <param name="Index">The page index</param>
        public PageElement GetElementAt(int Index)
        {
            // Returns null when Index is past the end, which includes every index when the row is
            // empty.
            if (Content.Count <= Index || Content.Count == 0)
            {
                return null;
            }
            return Content[Index];
        }
    }
}
