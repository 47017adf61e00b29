/*
 * Holds per-page rendering state: the bitmap pieces, paint bounds and lists of annotation and edit
 * visuals and their data records. RefRect wraps a Rect in a class so that copies of AnnotData or
 * TextEditData share one rectangle, and writing its ClientRect updates every holder. The copy
 * constructors copy references, so Annot, edit objects, visual lists and RefRects stay shared
 * between original and copy.
 */
using MiveVo.PdfViewer;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;

namespace MiveVo
{
    /// <summary>
    /// Reference wrapper around a Rect; the read-only properties mirror ClientRect, which callers
    /// replace or edit in place.
    /// </summary>
    internal class RefRect
    {
        public Rect ClientRect;
        public double Left
        {
            get
            {
                return ClientRect.Left;
            }
        }
        public double Top
        {
            get
            {
                return ClientRect.Top;
            }
        }
        public double Width
        {
            get
            {
                return ClientRect.Width;
            }
        }
        public double Height
        {
            get
            {
                return ClientRect.Height;
            }
        }
        public double Bottom
        {
            get
            {
                return ClientRect.Bottom;
            }
        }
        public double Right
        {
            get
            {
                return ClientRect.Right;
            }
        }

        public RefRect(Rect dataRect)
        {
            ClientRect = dataRect;
        }

        public RefRect(double left, double top, double width, double height)
        {
            ClientRect = new Rect(left, top, width, height);
        }

        /// <summary>
        /// Returns a copy of the wrapped Rect, so editing the result does not change the wrapper; a
        /// null wrapper throws NullReferenceException.
        /// </summary>
        public static implicit operator Rect(RefRect currentItem)
        {
            return currentItem.ClientRect;
        }
    }

    /// <summary>
    /// Per-annotation layout data: the core annotation, its client rectangle, paint rectangles,
    /// crop offsets, zoom and indexes.
    /// </summary>
    internal class AnnotData
    {
        public GalleFen.PDFAnnotation.CPDFAnnotation Annot;
        public RefRect ClientRect;
        public Rect PaintRect;
        public Rect PaintOffset;
        public Rect VisualRect;
        public int CropLeft;
        public int CropTop;
        public double CurrentZoom;
        public int AnnotIndex;
        public int PageIndex;
        public bool AnnotChanged;
        public int Rotation;
        public bool IsLogicRemoved = false;

        public AnnotData()
        {
            // Starts with an empty rectangle so ClientRect is never null for a default instance.
            ClientRect = new RefRect(0, 0, 0, 0);
        }

        public AnnotData(AnnotData copyItem)
        {
            Annot = copyItem.Annot;
            // The RefRect is shared, not copied, so later changes to its bounds show in both
            // instances.
            ClientRect = copyItem.ClientRect;
            PaintRect = copyItem.PaintRect;
            PaintOffset = copyItem.PaintOffset;
            VisualRect = copyItem.VisualRect;
            CropLeft = copyItem.CropLeft;
            CropTop = copyItem.CropTop;
            CurrentZoom = copyItem.CurrentZoom;
            AnnotIndex = copyItem.AnnotIndex;
            PageIndex = copyItem.PageIndex;
            AnnotChanged = copyItem.AnnotChanged;
            Rotation = copyItem.Rotation;
            IsLogicRemoved = copyItem.IsLogicRemoved;
        }
    }

    /// <summary>
    /// Per-edit-area layout data, pairing paint geometry with the edit page, area, document and
    /// page objects.
    /// </summary>
    internal class TextEditData
    {
        public RefRect ClientRect;
        public Rect PaintRect;
        public Rect PaintOffset;
        public Rect VisualRect;
        public double CurrentZoom;
        public int PageIndex;
        public int EditIndex;
        public GalleFen.PDFPage.CPDFEditPage EditPage;
        public GalleFen.PDFPage.Edit.CPDFEditArea EditArea;
        public GalleFen.PDFDocument.CPDFDocument Document;
        public GalleFen.PDFPage.CPDFPage PageCore;
        public int CropLeft;
        public int CropTop;

        public TextEditData()
        {
        }

        public TextEditData(TextEditData copyItem)
        {
            // Like AnnotData, the copy shares the RefRect and every edit object by reference.
            ClientRect = copyItem.ClientRect;
            PaintRect = copyItem.PaintRect;
            PaintOffset = copyItem.PaintOffset;
            VisualRect = copyItem.VisualRect;
            CurrentZoom = copyItem.CurrentZoom;
            PageIndex = copyItem.PageIndex;
            EditIndex = copyItem.EditIndex;
            EditPage = copyItem.EditPage;
            Document = copyItem.Document;
            EditArea = copyItem.EditArea;
            PageCore = copyItem.PageCore;
            CropLeft = copyItem.CropLeft;
            CropTop = copyItem.CropTop;
        }
    }

    /// <summary>
    /// One rendered page region: its bitmap or raw image bytes, the range and border rectangles,
    /// and the visuals and data lists drawn on it.
    /// </summary>
    internal class RangeRect
    {
        public WriteableBitmap Content { get; set; }
        public byte[] ImageData { get; set; }
        public Rect RectRange;
        public Rect PaintRange;
        public Rect PaintBorder;
        public Rect OutBorder;//绘制区域
        public int PageIndex { get; set; }
        public PageElement RenderPage { get; set; }
        public List<VisualElement> AnnotVisualList { get; set; } = new List<VisualElement>();
        public List<TextEditVisual> TextEditVisualList { get; set; } = new List<TextEditVisual>();
        public List<ImageEditVisual> ImageEditVisualList { get; set; } = new List<ImageEditVisual>();
        public List<AnnotData> AnnotCoreList { get; set; } = new List<AnnotData>();
        public List<TextEditData> TextEditCoreList { get; set; } = new List<TextEditData>();
        public List<TextEditData> ImageEditCoreList { get; set; } = new List<TextEditData>();
        public PagesViewer PageViewer { get; set; }

        public RangeRect()
        {
        }

        public RangeRect(RangeRect Item)
        {
            RectRange = Item.RectRange;
            PaintRange = Item.PaintRange;
            PaintBorder = Item.PaintBorder;
            OutBorder = Item.OutBorder;
            // The bitmap is cloned so the copy can be changed separately, while the annotation
            // lists and page objects stay shared.
            Content = Item.Content?.Clone();
            PageIndex = Item.PageIndex;
            RenderPage = Item.RenderPage;
            AnnotVisualList = Item.AnnotVisualList;
            // ImageData and the text and image edit lists are not copied, so the new instance
            // keeps null ImageData and empty edit lists.
            AnnotCoreList = Item.AnnotCoreList;
            PageViewer = Item.PageViewer;
        }
    }

    /// <summary>
    /// One rendered tile, given by column and row, with its pixel bytes and the rectangle it
    /// covers.
    /// </summary>
    internal class PagePieceRect
    {
        public int Column;
        public int Row;
        public byte[] ImageData;
        public Rect Range;

        public PagePieceRect()
        {
        }
    }
}
