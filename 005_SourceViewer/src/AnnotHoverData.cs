using MiveVo.PdfViewer;
using System;
using System.Windows;
using System.Windows.Media;

namespace MiveVo
{
    /// <summary>
    /// Data of hover annotation.
    /// </summary>
    public class AnnotHoverData
    {
        /// <summary>
        /// Drawing context.
        /// </summary>
        public DrawingContext DrawContext { get; internal set; } = null;
        /// <summary>
        /// Location to be drawn
        /// </summary>
        public Rect PaintRect { get; internal set; }
        /// <summary>
        /// Actual location.
        /// </summary>
        public Rect BoundRect { get; internal set; }
        /// <summary>
        /// Annotations
        /// </summary>
        public GalleFen.PDFAnnotation.CPDFAnnotation Annot { get { if (HoverAnnot != null && HoverAnnot.RawData != null) { return HoverAnnot.RawData.Annot; } return null; } }
        /// <summary>
        /// Source of the Annot property. Annot returns null when this is null or has no RawData, so
        /// callers must handle a null annotation.
        /// </summary>
        internal VisualElement HoverAnnot { get; set; } = null;
        /// <summary>
        /// Whether drawing should continue.
        /// </summary>
        internal Boolean IsNeedDraw { get; set; }
    }
}
