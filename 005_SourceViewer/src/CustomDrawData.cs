using MiveVo.AnnotEvent;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace MiveVo
{
    /// <summary>
    /// One page entry in CustomDrawData.DrawPages, pairing an index with its draw and page
    /// rectangles.
    /// </summary>
    public class DrawPageData
    {
        /// <summary>
        /// Page number
        /// </summary>
        public int PageIndex { get; set; }
        /// <summary>
        /// Location to be drawn
        /// </summary>
        public Rect PaintRect { get; set; }
        /// <summary>
        /// Pixel location of PDF page
        /// </summary>
        public Rect PageBound { get; set; }
    }

    /// <summary>
    /// Drawing data.
    /// </summary>
    public class CustomDrawData
    {
        /// <summary>
        /// Drawing context.
        /// </summary>
        public DrawingContext DrawContext { get; internal set; } = null;
        /// <summary>
        /// Scaling ratio.
        /// </summary>
        public double Zoom { get; internal set; }

        /// <summary>
        /// Has no initializer, so it is null until set internally.
        /// </summary>
        public List<DrawPageData> DrawPages { get; internal set; }

    }
}
