/*
 * Pairs text with the rectangle and brush to paint it, the brush defaulting to a translucent
 * colour with alpha 70 of 255, plus search data.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace MiveVo.PdfViewer
{
    internal class TextDrawRect
    {
        public string Text { get; set; }
        public Rect DrawRect { get; set; }
        public SolidColorBrush PaintBrush { get; set; } = new SolidColorBrush(Color.FromArgb(70,70,130,180));

        internal TextSearchItem SearchInfo { get; set; }
        internal Boolean DrawActiveSearch { get; set; } = false;
    }
}
