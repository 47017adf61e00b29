using GalleFen.PDFAnnotation;
using GalleFen.PDFAnnotation.Form;
using GalleFen.PDFDocument;
using GalleFen.PDFPage;
using GalleFen.Render;
using GalleFen.Renderer;
using MiveVo.Layer;
using System.Collections.Generic;
using System.Windows;

namespace MiveVo
{
    ///<summary>
    /// The current smallest view node
    ///</summary>
    internal class PageViewData
    {
        public int PageIndex { get; set; }

        public System.Windows.Size ViewSize { get; set; }

        public System.Windows.Size RawSize { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        /// <summary>
        /// Whole pixels, because ArrangePagePosition truncates each scaled width it adds.
        /// </summary>
        public int Left = 0;

        public double Top = 0;
    }

    /// <summary>
    /// A row of pages laid out together. Item widths are unscaled and are multiplied by the zoom
    /// when arranged.
    /// </summary>
    internal class VirtualNode
    {
        public List<PageViewData> Items { get; private set; }

        public int VirtualIndex { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public double BaseWidth { get; set; }

        public double BaseHeight { get; set; }

        public int Left = 0;

        public double Top { get; set; }

        /// <summary>
        /// Reports 0 rather than throwing if Items is ever null.
        /// </summary>
        public int Count
        {
            get
            {
                if (Items != null)
                    return Items.Count;
                return 0;
            }
        }

        public VirtualNode()
        {
            Items = new List<PageViewData>();
        }

        /// <summary>
        /// Places items left to right from this node's Left, all on this node's Top. An empty node
        /// places nothing.
        /// </summary>
        public void ArrangePagePosition(int Padding, double CurrentZoom)
        {
            for (int i = 0; i < Count; i++)
            {
                // The scaled width is truncated to an int. With Left 0, Width 100, zoom 1.5 and
                // Padding 8, the second item starts at 0 + 150 + 8 = 158.
                Items[i].Left = i == 0 ? Left : Items[i - 1].Left + (int)(Items[i - 1].Width * CurrentZoom) + i * Padding;
                Items[i].Top = Top;
            }
        }
    }

    internal class RenderData
    {
        /// <summary>
        /// Rendered image data
        /// </summary>
        public byte[] ImageData { get; set; } = new byte[0];

        /// <summary>
        /// The current page number of the rendering throughput
        /// </summary>
        public int PageIndex { get; set; }

        /// <summary>
        /// The rendering area of the current page
        /// </summary>
        public Rect RenderRect { get; set; }

        /// <summary>
        /// Display area of the current page
        /// </summary>
        public Rect PaintRect { get; set; }

        /// <summary>
        /// The bounding box of the current page
        /// </summary>
        public Rect PageBound { get; set; }

        /// <summary>
        /// PDF background color
        /// </summary>
        public uint PDFBackground { get; set; }
    }

    internal class RenderFrame
    {
        public CPDFDocument PDFDoc { get; set; }

        public Dictionary<int, List<RenderData>> Renders { get; set; }

        public DrawModess DrawModes { get; set; } = DrawModess.Normal;

        public uint Background { get; set; } = 0xFFFFFFFF;
        public double ZoomFactor { get; set; }
        public List<AnnotData> AnnotDataList { get; set; }
        /// <summary>
        /// Current Drawing Page
        /// </summary>
        public int PageIndex { get; set; } = -1;

        public RenderFrame()
        {
            Renders = new Dictionary<int, List<RenderData>>();
            AnnotDataList = new List<AnnotData>();
        }
    }

    /// <summary>
    /// Compatible struct rect
    /// </summary>
    public class RefRect
    {
        /// <summary>
        /// A class wrapping the Rect struct, so every holder of one RefRect sees the same
        /// rectangle. Assign this field to change it, because the properties only read it.
        /// </summary>
        public Rect ClientRect;
        public double Left { get => ClientRect.Left; }

        public double Top { get => ClientRect.Top; }

        public double Width { get => ClientRect.Width; }

        public double Height { get => ClientRect.Height; }

        public double Bottom { get => ClientRect.Bottom; }

        public double Right { get => ClientRect.Right; }

        public RefRect(Rect dataRect)
        {
            ClientRect = dataRect;
        }

        public RefRect(double left, double top, double width, double height)
        {
            ClientRect = new Rect(left, top, width, height);
        }

        /// <summary>
        /// Returns a copy of the rectangle. A null RefRect throws here.
        /// </summary>
        public static implicit operator Rect(RefRect currentItem)
        {
            return currentItem.ClientRect;
        }
    }

    public class AnnotData
    {
        /// <summary>
        /// Annotate types such as ink signature, paragraph circle, etc. refer to S_TYPE_ANNOT
        /// </summary>
        public C_ANNOTATION_TYPE AnnotType;

        public CPDFAnnotation Annot;

        /// <summary>
        /// Annotate the rectangle for clicking and moving ---- The default caliber is a rotation of 0 when the page is at 0, and no zoom-ratio-free coordinates
        /// </summary>
        public RefRect ClientRect;

        /// <summary>
        /// The rectangle of the annotation to draw on the screen
        /// </summary>
        public Rect PaintRect;

        /// <summary>
        /// Deviation of the annotation rectangle on the screen
        /// </summary>
        public Rect PaintOffset;

        /// <summary>
        /// The perception rectangle of annotation clicks and moves on the window, include an extra margin on every sides
        /// </summary>
        public Rect VisualRect;

        public int CropLeft;

        public int CropTop;

        public double CurrentZoom;

        public int AnnotIndex;

        public int PageIndex;

        public int Rotation;

        public bool IsLogicRemoved;

        public AnnotData()
        {
            // Starts as an empty rectangle, so ClientRect is not null after default construction.
            ClientRect = new RefRect(0, 0, 0, 0);
        }

        public AnnotData(AnnotData copyItem)
        {
            AnnotType = copyItem.AnnotType;
            Annot = copyItem.Annot;
            // Shares the same RefRect object with copyItem, so changing its rectangle affects
            // both. The Rect fields below are copied by value.
            ClientRect = copyItem.ClientRect;
            PaintRect = copyItem.PaintRect;
            PaintOffset = copyItem.PaintOffset;
            VisualRect = copyItem.VisualRect;
            CurrentZoom = copyItem.CurrentZoom;
            AnnotIndex = copyItem.AnnotIndex;
            PageIndex = copyItem.PageIndex;
            Rotation = copyItem.Rotation;
            IsLogicRemoved = copyItem.IsLogicRemoved;
        }
    }
}
