/*
 * Turns one PDF page into rendering data: where the page sits in the scrolled layout, which
 * annotations and text or image edit areas fall in a requested range, and the pixel bytes for that
 * range. BindAnnotsView and BindTextEditView refresh the per-page lists (DocAnnots, AnnotCoreList,
 * TextBlockList, ImageBlockList), then copy each entry into the given RangeRect with coordinates
 * for painting. GetBitmapDataFromCache and RenderPdfToCache share CacheZoom, CachePageBitmap and
 * RenderAreaList. Under FixSize and FullPage the cache must be filled by RenderPdfToCache before
 * GetBitmapDataFromCache can report a hit. FullView bypasses the cache entirely.
 */
using System.Windows;
using System.Collections.Generic;
using GalleFen.PDFDocument;
using GalleFen.PDFAnnotation;
using System;
using GalleFen.PDFPage;
using GalleFen.PDFPage.Edit;
using System.Linq;

namespace MiveVo
{
    /// <summary>
    /// Calculate page rendering data
    /// </summary>
    internal class PageElement
    {
        /// <summary>
        /// internal Annotations list
        /// </summary>
        internal List<CPDFAnnotation> DocAnnots = new List<CPDFAnnotation>();

        /// <summary>
        /// Current Annot count
        /// </summary>
        private int CurrentAnnotCount;

        /// <summary>
        /// Page index. 
        /// </summary>
        public int PageIndex { get; set; }

        /// <summary>
        /// Page size 
        /// </summary>
        public Size PageSize { get; set; }

        /// <summary>
        /// Page left position
        /// </summary>
        public int Left { get; set; }

        /// <summary>
        /// Page top position
        /// </summary>
        public long Top { get; set; }

        /// <summary>
        /// Copped left value
        /// </summary>
        public int CropLeft { get; set; }

        /// <summary>
        /// Copped top offset
        /// </summary>
        public int CropTop { get; set; }

        /// <summary>
        /// Flag for RenderTask
        /// </summary>
        public RangeRect RenderTask { get; set; }

        /// <summary>
        /// Document page
        /// </summary>
        public CPDFPage DocPage { get; set; }

        /// <summary>
        /// Edit page
        /// </summary>
        public CPDFEditPage EditPage { get; set; }

        /// <summary>
        /// Visible rect for current page
        /// </summary>
        public Rect VisibleRect { get; set; }

        /// <summary>
        /// Render mode
        /// </summary>
        public RangeMode Mode { get; set; }

        /// <summary>
        /// Cache zoom level
        /// </summary>
        public double CacheZoom { get; set; }

        /// <summary>
        /// Bitmap data for whole page in full page 
        /// </summary>
        public byte[] CachePageBitmap { get; set; }

        /// <summary>
        /// Edit count for current page
        /// </summary>
		public int EditCount { get; set; }

        /// <summary>
        /// ForceLoad annot or editarea
        /// </summary>
		public bool ForceLoad { get; set; }

        /// <summary>
        /// Annot rendered list
        /// </summary>
        public List<AnnotData> AnnotCoreList { get; set; } = new List<AnnotData>();

        /// <summary>
        /// Text Edit area list.
        /// </summary>
        public List<TextEditData> TextBlockList { get; set; } = new List<TextEditData>();

        /// <summary>
        /// Image Edit area list.
        /// </summary>
        public List<TextEditData> ImageBlockList { get; set; } = new List<TextEditData>();

        /// <summary>
        /// Rendered pieces list
        /// </summary>
        public Dictionary<string, PagePieceRect> RenderAreaList { get; set; } = new Dictionary<string, PagePieceRect>();

        /// <summary>
        /// Get page viewr rect
        /// <code lang="C#">
        /// Rect rect = GetViewRec(currentZoom)
        /// </code>
        /// </summary>
        /// <param name="CurrentZoom"></param>
        /// <returns></returns>
        public Rect GetViewRect(double CurrentZoom)
        {
            // Left and Top are already layout coordinates and are used as they are, while the size
            // is scaled; a 600x800 page at zoom 1.5 gives a 900x1200 rect at (Left, Top).
            return new Rect(Left, Top, PageSize.Width * CurrentZoom, PageSize.Height * CurrentZoom);
        }

        /// <summary>
        /// Bind the annotation list of the page when the annotation count changed.
        /// </summary>
        /// <param name="Document"></param>
        internal void BindPageAnnotCoreList(CPDFDocument Document)
        {
            CPDFPage PageCore = Document.PageAtIndex(PageIndex, true);
            int MaxCount = PageCore.GetAnnotCount();
            // The list is rebuilt when no count has been stored yet (so a page with no annotations
            // re-queries on every call) or when the count changed; annotations edited without
            // changing the count keep their existing AnnotData objects.
            if (CurrentAnnotCount == 0 || CurrentAnnotCount != MaxCount)
            {
                List<CPDFAnnotation> PageAnnots = PageCore.GetAnnotations();
                // The count is stored before the empty check, so an empty page still records 0 and
                // goes through this branch again next time.
                CurrentAnnotCount = MaxCount;
                // With no annotations both lists are emptied and the method returns early, leaving
                // nothing stale for BindAnnotsView to project.
                if (MaxCount == 0 || PageAnnots == null)
                {
                    DocAnnots.Clear();
                    AnnotCoreList.Clear();
                    return;
                }

                // DocAnnots takes the list returned by the page, so AnnotIndex below is the
                // position within that same list.
                DocAnnots = PageAnnots;
                List<AnnotData> RenderAnnots = new List<AnnotData>();
                foreach (var annot in DocAnnots)
                {
                    if (annot != null)
                    {
                        AnnotData Item = new AnnotData();
                        Item.AnnotChanged = true;
                        Item.Annot = annot;
                        Item.PageIndex = PageIndex;
                        // IndexOf returns the first matching position, so for each non-null
                        // annotation this is its slot in DocAnnots, with null entries still
                        // counted.
                        Item.AnnotIndex = DocAnnots.IndexOf(annot);
                        // An annotation without a page gets rotation 0.
                        Item.Rotation = annot.Page != null ? annot.Page.Rotation : 0;
                        var ibound = annot.GetRect();
                        // Converts PDF points (1/72 inch) to pixels at Helpers.Dpi; if Dpi were
                        // 96, a left edge of 72 pt would become 96 px.
                        Item.ClientRect = new RefRect((ibound.left / 72.0f * Helpers.Dpi),
                        (ibound.top / 72.0f * Helpers.Dpi),
                        (ibound.width() / 72.0f * Helpers.Dpi),
                        (ibound.height() / 72.0f * Helpers.Dpi));
                        RenderAnnots.Add(Item);
                    }
                }
                // The finished list replaces AnnotCoreList in one assignment instead of being
                // filled in place.
                AnnotCoreList = RenderAnnots;
            }
        }


        /// <summary>
        /// Check the range and bind the annotation data.
        /// </summary>
        /// <param name="Document">The current opened document object</param>
        /// <param name="CurrentZoom">Zoom factor</param>
        /// <param name="CurrentTask">Rndering data</param>
		public void BindAnnotsView(CPDFDocument Document, double CurrentZoom, RangeRect CurrentTask)
        {
            // Any exception ends binding with no report, so CurrentTask may hold only the items
            // added before the failure.
            try
            {
                BindPageAnnotCoreList(Document);
                if (CurrentTask != null)
                {
                    // The task list is rebuilt from scratch on every call, so it never keeps
                    // entries from an earlier pass.
                    CurrentTask.AnnotCoreList.Clear();
                    foreach (var item in AnnotCoreList)
                    { 
                        // The rect is reread from the annotation on every call, so a moved
                        // annotation is tracked even when the count check above did not rebuild
                        // the list.
                        var ibound = item.Annot.GetRect();
                        item.ClientRect = new RefRect((ibound.left / 72.0f * Helpers.Dpi),
                        (ibound.top / 72.0f * Helpers.Dpi),
                        (ibound.width() / 72.0f * Helpers.Dpi),
                        (ibound.height() / 72.0f * Helpers.Dpi));;
                        // Page-pixel rect at this zoom, in the same uncropped page space as
                        // CurrentTask.RectRange, which already includes the crop offset.
                        Rect clientRect = new Rect(item.ClientRect.Left * CurrentZoom, item.ClientRect.Top * CurrentZoom, item.ClientRect.Width * CurrentZoom, item.ClientRect.Height * CurrentZoom);
                        Rect paintRect = clientRect;
                        // Shifts into view coordinates: PaintBorder holds the page origin relative
                        // to the view, and the crop offset is removed; ClientRect.Left 100, zoom
                        // 2, PaintBorder.X 50 and CropLeft 10 give X = 200 + 50 - 20 = 230.
                        paintRect.X += CurrentTask.PaintBorder.X - CropLeft * CurrentZoom;
                        paintRect.Y += CurrentTask.PaintBorder.Y - CropTop * CurrentZoom;
                        // The task receives its own copy, so the paint and visibility fields set
                        // below stay off the shared AnnotCoreList entry.
                        AnnotData Item = new AnnotData(item);
                        Item.PaintRect = paintRect;
                        Item.CropLeft = CropLeft;
                        Item.CropTop = CropTop;
                        Item.PaintOffset = CurrentTask.PaintBorder;
                        Item.CurrentZoom = CurrentZoom;
                        // Every annotation is added to the task; those outside the range stay
                        // marked as logically removed and have no VisualRect set here.
                        Item.IsLogicRemoved = true;
                        if (clientRect.IntersectsWith(CurrentTask.RectRange))
                        {
                            clientRect.Intersect(CurrentTask.RectRange);
                            // VisualRect is relative to the rendered range's top-left corner; with
                            // RectRange at (700,0) and an overlap starting at (750,20), it starts
                            // at (50,20).
                            Item.VisualRect = new Rect(clientRect.Left - CurrentTask.RectRange.Left, clientRect.Top - CurrentTask.RectRange.Top, clientRect.Width, clientRect.Height);
                            Item.IsLogicRemoved = false;
                        }
                        CurrentTask.AnnotCoreList.Add(Item);
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Check the range and bind the edit text data.
        /// </summary>
        /// <param name="Document">The current opened document object</param>
        /// <param name="CurrentZoom">Zoom factor</param>
        /// <param name="CurrentTask">Rndering data</param>
        private void BindEditData(CPDFDocument Document, double CurrentZoom, RangeRect CurrentTask,CPDFEditType editType)
        {
            // ForceLoad is consumed by the first call and then reset, so when text and image are
            // both bound, only the first call can force a reload.
            List<CPDFEditArea> EditAreaList = EditPage.GetEditAreaList(ForceLoad);
            ForceLoad = false;
            // EditCount counts areas of every type, not only the type being bound.
            EditCount = EditAreaList.Count;
            // With no edit areas, only the lists for the requested type are cleared; the other
            // type's lists are left as they were.
            if (EditAreaList.Count == 0)
            {
                if (editType == CPDFEditType.EditText) 
                {
                    CurrentTask.TextEditCoreList.Clear();
                    TextBlockList.Clear();
                }
                if (editType == CPDFEditType.EditImage) 
                {
                    CurrentTask.ImageEditCoreList.Clear();
                    ImageBlockList.Clear();
                }
                return;
            }

            List<TextEditData> RenderEditTexts = new List<TextEditData>();
            // Only areas of the requested type are kept; a page with areas of other types only
            // ends up with an empty list for this type.
            foreach (var Item in EditAreaList)
            {
                if (Item.Type == editType)
                {
                    var ibound = Item.GetFrame();
                    if (editType == CPDFEditType.EditImage)
                    {
                        // Image areas are placed by their clip rect rather than their frame.
                        ibound = (Item as CPDFEditImageArea).GetClipRect();
                    }
                    TextEditData editBlockItem = new TextEditData();
                    editBlockItem.PageIndex = PageIndex;
                    // EditIndex is the position in the full edit area list, including areas of the
                    // other type.
                    editBlockItem.EditIndex = EditAreaList.IndexOf(Item);
                    editBlockItem.EditPage = EditPage;
                    editBlockItem.Document = Document;
                    editBlockItem.PageCore = DocPage;
                    editBlockItem.EditArea = Item;
                    // Points are converted to pixels at Helpers.Dpi, the same conversion used for
                    // annotations.
                    editBlockItem.ClientRect = new RefRect(ibound.Left * Helpers.Dpi/72, ibound.Top * Helpers.Dpi/72, ibound.Width * Helpers.Dpi / 72,ibound.Height * Helpers.Dpi / 72);
                    editBlockItem.CropLeft = CropLeft;
                    editBlockItem.CropTop = CropTop;
                    RenderEditTexts.Add(editBlockItem);
                }
            }

            // The page-level list for the type is replaced, and the task list is cleared before
            // the entries below are re-added.
            if (editType == CPDFEditType.EditText) 
            {
                TextBlockList = RenderEditTexts;
                CurrentTask.TextEditCoreList.Clear();
            }
                
            
            if (editType == CPDFEditType.EditImage) 
            {
                ImageBlockList = RenderEditTexts;
                CurrentTask.ImageEditCoreList.Clear();
            }

            // Every area of the type is added to the task: visible ones get a clipped VisualRect,
            // and the rest get Rect.Empty.
            foreach (var item in RenderEditTexts)
            {
                Rect clientRect = new Rect(item.ClientRect.Left * CurrentZoom, item.ClientRect.Top * CurrentZoom, item.ClientRect.Width * CurrentZoom, item.ClientRect.Height * CurrentZoom);
                if (clientRect.IntersectsWith(CurrentTask.RectRange))
                {
                    Rect paintRect = clientRect;
                    paintRect.X += CurrentTask.PaintBorder.X - CropLeft * CurrentZoom;
                    paintRect.Y += CurrentTask.PaintBorder.Y - CropTop * CurrentZoom;
                    TextEditData editBlockItemTemp = new TextEditData(item);
                    editBlockItemTemp.PaintRect = paintRect;
                    // Clipping happens after PaintRect has been copied, so PaintRect keeps the
                    // full area and only VisualRect is clipped.
                    clientRect.Intersect(CurrentTask.RectRange);
                    // VisualRect is relative to the rendered range's origin, the same as for
                    // annotations.
                    editBlockItemTemp.VisualRect = new Rect(clientRect.Left - CurrentTask.RectRange.Left, clientRect.Top - CurrentTask.RectRange.Top, clientRect.Width, clientRect.Height);
                    editBlockItemTemp.PaintOffset = CurrentTask.PaintBorder;
                    editBlockItemTemp.CurrentZoom = CurrentZoom;
                    if (editType == CPDFEditType.EditText) 
                    {
                        CurrentTask.TextEditCoreList.Add(editBlockItemTemp);
                    }
                    
                    if (editType == CPDFEditType.EditImage) 
                    {
                        CurrentTask.ImageEditCoreList.Add(editBlockItemTemp);
                    }
                }
                else
                {
                    Rect paintRect = clientRect;
                    paintRect.X += CurrentTask.PaintBorder.X - CropLeft * CurrentZoom;
                    paintRect.Y += CurrentTask.PaintBorder.Y - CropTop * CurrentZoom;
                    TextEditData editBlockItemTemp = new TextEditData(item);
                    editBlockItemTemp.PaintRect = paintRect;
                    // Rect.Empty marks an area that is outside the rendered range.
                    editBlockItemTemp.VisualRect = Rect.Empty;
                    editBlockItemTemp.PaintOffset = CurrentTask.PaintBorder;
                    editBlockItemTemp.CurrentZoom = CurrentZoom;
                    
                    if (editType == CPDFEditType.EditText) 
                    {
                        CurrentTask.TextEditCoreList.Add(editBlockItemTemp);
                    }
                    
                    if (editType == CPDFEditType.EditImage) 
                    {
                        CurrentTask.ImageEditCoreList.Add(editBlockItemTemp);
                    }
                }
            }
        }

        /// <summary>
        /// Check the range and bind the edit text data.
        /// </summary>
        /// <param name="Document">The current opened document object</param>
        /// <param name="CurrentZoom">Zoom factor</param>
        /// <param name="CurrentTask">Rndering data</param>
        public void BindTextEditView(CPDFDocument Document, double CurrentZoom, RangeRect CurrentTask)
        {
            try
            {
                if (CurrentTask != null)
                {
                    // DocPage and EditPage are fetched once and then reused; BeginEdit runs only
                    // when the edit page is first created.
                    if (DocPage == null)
                    {
                        DocPage = Document.PageAtIndex(PageIndex, true);
                    }

                    if (EditPage == null)
                    {
                        EditPage = DocPage.GetEditPage();
                        EditPage.BeginEdit(CPDFEditType.EditTextAndImage);
                    }

                    // Each flag is tested on its own, so a mode with both text and image bits
                    // binds both types, text first.
                    if (CurrentTask.PageViewer != null && (CurrentTask.PageViewer.TextEditMode & CPDFEditType.EditText) == CPDFEditType.EditText)
                    {
                        BindEditData(Document, CurrentZoom, CurrentTask, CPDFEditType.EditText);
                    }

                    if (CurrentTask.PageViewer != null && (CurrentTask.PageViewer.TextEditMode & CPDFEditType.EditImage) == CPDFEditType.EditImage)
                    {
                        BindEditData(Document, CurrentZoom, CurrentTask, CPDFEditType.EditImage);
                    }
                    
                }
            }
            catch (Exception ex)
            {

            }
            
        }

        /// <summary>
        /// Get bitmap data from cache
        /// </summary>
        /// <param name=" renderInfo"> Rendering  data</param>
        /// <param name="currentZoom">Zoom factor</param>
        public bool GetBitmapDataFromCache(RangeRect renderInfo, double currentZoom)
        {
            bool result = false;
            // Under FixSize, cached 512-pixel tiles are assembled; under FullPage, the range is
            // copied out of one whole-page bitmap; FullView never hits the cache and returns
            // false.
            switch (Mode)
            {
                case RangeMode.FixSize:
                    // A zoom change drops all tiles; CacheZoom itself is updated only in
                    // RenderPdfToCache.
                    if (CacheZoom != currentZoom)
                    {
                        RenderAreaList.Clear();
                    }
                    // The coordinate is truncated to int before integer division, so tile indices
                    // are floors; a range from 700 to 1300 covers columns 1 and 2.
                    int xStart = (int)renderInfo.RectRange.Left / 512;
                    int xEnd = (int)renderInfo.RectRange.Right / 512;
                    int yStart = (int)renderInfo.RectRange.Top / 512;
                    int yEnd = (int)renderInfo.RectRange.Bottom / 512;
                    // 4 bytes per pixel. The buffer is attached to renderInfo before success is
                    // known, so on a miss ImageData holds a partly filled buffer.
                    byte[] imageData = new byte[(int)renderInfo.RectRange.Width * (int)renderInfo.RectRange.Height * 4];
                    renderInfo.ImageData = imageData;
                    result = true;
                    for (int y = yStart; y <= yEnd; y++)
                    {
                        for (int x = xStart; x <= xEnd; x++)
                        {
                            // The key "row_col" must match the one built in RenderPdfToCache.
                            string key = y.ToString() + "_" + x.ToString();
                            if (!RenderAreaList.ContainsKey(key))
                            {
                                // One missing tile makes the whole lookup a miss; this break
                                // leaves the column loop, and the check after it leaves the row
                                // loop.
                                result = false;
                                break;
                            }
                            byte[] rawData = RenderAreaList[key].ImageData;
                            Rect intRect = renderInfo.RectRange;
                            // Only the overlap of the requested range and this tile is copied.
                            intRect.Intersect(RenderAreaList[key].Range);
                            for (int j = (int)intRect.Top; j < (int)intRect.Bottom; j++)
                            {
                                for (int i = (int)intRect.Left; i < (int)intRect.Right; i++)
                                {
                                    // pos1 indexes the destination and pos2 the 512-wide tile; for
                                    // range left 700 and width 600, pixel (800,10) in the tile
                                    // starting at 512 gives pos1 = (10*600+100)*4 = 24400 and pos2
                                    // = (10*512+288)*4 = 21632.
                                    int pos1 = (int)((j - renderInfo.RectRange.Top) * renderInfo.RectRange.Width + (i - renderInfo.RectRange.Left)) * 4;
                                    int pos2 = (int)((j - (int)RenderAreaList[key].Range.Top) * (int)RenderAreaList[key].Range.Width + i - RenderAreaList[key].Range.Left) * 4;
                                    imageData[pos1] = rawData[pos2];
                                    imageData[pos1 + 1] = rawData[pos2 + 1];
                                    imageData[pos1 + 2] = rawData[pos2 + 2];
                                    imageData[pos1 + 3] = rawData[pos2 + 3];
                                }
                            }
                        }
                        if (!result)
                        {
                            break;
                        }
                    }
                    break;
                case RangeMode.FullPage:
                    // A hit requires a bitmap rendered at exactly this zoom.
                    if (CacheZoom == currentZoom && CachePageBitmap != null)
                    {
                        result = true;
                        byte[] imageData1 = new byte[(int)renderInfo.RectRange.Width * (int)renderInfo.RectRange.Height * 4];
                        renderInfo.ImageData = imageData1;
                        for (int j = (int)renderInfo.RectRange.Top; j < renderInfo.RectRange.Bottom; j++)
                        {
                            for (int i = (int)renderInfo.RectRange.Left; i < renderInfo.RectRange.Right; i++)
                            {
                                int pos1 = (int)((j - renderInfo.RectRange.Top) * renderInfo.RectRange.Width + (i - renderInfo.RectRange.Left)) * 4;
                                // Source rows are (int)(PageSize.Width*zoom) pixels wide, the same
                                // width RenderPdfToCache uses; i and j are absolute page-pixel
                                // coordinates.
                                int pos2 = (int)((j * (int)(PageSize.Width * currentZoom) + i)) * 4;
                                imageData1[pos1] = CachePageBitmap[pos2];
                                imageData1[pos1 + 1] = CachePageBitmap[pos2 + 1];
                                imageData1[pos1 + 2] = CachePageBitmap[pos2 + 2];
                                imageData1[pos1 + 3] = CachePageBitmap[pos2 + 3];
                            }
                        }
                    }
                    break;
                case RangeMode.FullView:
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Caculate render pieces to cache
        /// </summary>
        /// <param name="renderInfo">Rendering  data </param>
        /// <param name="renderKey">Rendering Key</param>
        public void RenderPdfToCache(RangeRect renderInfo, RenderFrame renderKey)
        {
            switch (Mode)
            {
                case RangeMode.FixSize:
                    // Recording the zoom here stops the next GetBitmapDataFromCache call from
                    // clearing the tiles just rendered.
                    CacheZoom = renderKey.ZoomFactor;
                    // Same tile arithmetic as in GetBitmapDataFromCache, so both methods cover the
                    // same set of tiles.
                    int xStart = (int)renderInfo.RectRange.Left / 512;
                    int xEnd = (int)renderInfo.RectRange.Right / 512;
                    int yStart = (int)renderInfo.RectRange.Top / 512;
                    int yEnd = (int)renderInfo.RectRange.Bottom / 512;
                    for (int y = yStart; y <= yEnd; y++)
                    {
                        for (int x = xStart; x <= xEnd; x++)
                        {
                            string key = y.ToString() + "_" + x.ToString();
                            // Only missing tiles are rendered; tiles already in the cache are
                            // kept.
                            if (!RenderAreaList.ContainsKey(key))
                            {
                                PagePieceRect pieceRect = new PagePieceRect();
                                pieceRect.Column = x;
                                pieceRect.Row = y;
                                // Every tile is a full 512x512 square, including tiles at the page
                                // edge.
                                pieceRect.Range = new Rect(x * 512, y * 512, 512, 512);
                                pieceRect.ImageData = CPDFWrapper.RenderPDFPageToArray(renderKey.Doc, renderInfo.PageIndex, pieceRect.Range, renderKey.ZoomFactor, false, false, renderKey.DrawMode, renderKey.CustomBgColor);
                                RenderAreaList.Add(key, pieceRect);
                            }
                        }
                    }
                    break;
                case RangeMode.FullView:
                    // FullView renders only the requested range, straight into the task, with
                    // nothing stored.
                    renderInfo.ImageData = CPDFWrapper.RenderPDFPageToArray(renderKey.Doc, renderInfo.PageIndex, renderInfo.RectRange, renderKey.ZoomFactor, false, false, renderKey.DrawMode, renderKey.CustomBgColor);
                    break;
                case RangeMode.FullPage:
                    // The whole page is re-rendered only when the zoom changed or no bitmap exists
                    // yet.
                    if (CacheZoom != renderKey.ZoomFactor || CachePageBitmap == null)
                    {
                        CacheZoom = renderKey.ZoomFactor;
                        // The whole page at this zoom is rendered into one buffer, whose row width
                        // the FullPage copy in GetBitmapDataFromCache relies on.
                        CachePageBitmap = CPDFWrapper.RenderPDFPageToArray(renderKey.Doc, renderInfo.PageIndex, new Rect(0, 0, (int)(PageSize.Width * renderKey.ZoomFactor), (int)(PageSize.Height * renderKey.ZoomFactor)), renderKey.ZoomFactor, false, false, renderKey.DrawMode, renderKey.CustomBgColor);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Clear cache
        /// </summary>
        public void ClearPageCache()
        {
            // Both caches are dropped; CacheZoom is left unchanged, so the next render under
            // either mode rebuilds the cache.
            CachePageBitmap = null;
            RenderAreaList.Clear();
        }
    }
}
