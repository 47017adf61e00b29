using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace MiveVo.PdfViewer
{
    /// <summary>
    /// Adorner that shows a drawing following the cursor (tool cursors such as the stamp preview)
    /// </summary>
    internal class AdornerDrawing : Adorner
    {
        private Drawing drawing;

        public AdornerDrawing(UIElement adornedElement) : base(adornedElement)
        {
            IsHitTestVisible = false;
        }

        /// <summary>
        /// Replaces the drawing and repaints
        /// </summary>
        public void InvaildDraw(Drawing newDrawing)
        {
            drawing = newDrawing;
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (drawing != null)
            {
                drawingContext.DrawDrawing(drawing);
            }
        }
    }
}
