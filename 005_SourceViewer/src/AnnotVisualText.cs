using GalleFen.Import;
using GalleFen.PDFAnnotation;
using GalleFen.PDFDocument;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace MiveVo
{
    /// <summary>
    /// Base of the text markup visuals (highlight, underline, strikeout, squiggly)
    /// </summary>
    internal class AnnotVisualText : VisualElement
    {
        /// <summary>
        /// Marked rects on the page at zoom 1 (device pixels)
        /// </summary>
        protected List<Rect> QuartRectList = new List<Rect>();

        /// <summary>
        /// Cover drawn over the marked rects so that they take the mouse
        /// </summary>
        protected SolidColorBrush CoverBrush = new SolidColorBrush(Colors.Transparent);

        /// <summary>
        /// Line thickness at the current zoom
        /// </summary>
        protected double DrawThickness
        {
            get
            {
                return Math.Max(1.0, CurrentZoom);
            }
        }

        public AnnotVisualText(CPDFAnnotation annot, int annotIndex) : base(annot, annotIndex)
        {
            CPDFMarkupAnnotation markupAnnot = annot as CPDFMarkupAnnotation;
            if (markupAnnot != null && markupAnnot.QuardRects != null)
            {
                foreach (CRect rect in markupAnnot.QuardRects)
                {
                    double cleft = Math.Min(rect.left, rect.right);
                    double cright = Math.Max(rect.left, rect.right);
                    double ctop = Math.Min(rect.top, rect.bottom);
                    double cbottom = Math.Max(rect.top, rect.bottom);
                    QuartRectList.Add(new Rect(cleft / 72.0 * Helpers.Dpi, ctop / 72.0 * Helpers.Dpi, (cright - cleft) / 72.0 * Helpers.Dpi, (cbottom - ctop) / 72.0 * Helpers.Dpi));
                }
            }
        }

        /// <summary>
        /// Text of the page under the marked rects
        /// </summary>
        internal string GetMarkupContent(CPDFDocument document)
        {
            StringBuilder content = new StringBuilder();
            if (document == null)
            {
                return string.Empty;
            }
            foreach (Rect rect in QuartRectList)
            {
                Rect rawRect = Helpers.GetRawRect(rect);
                double middleY = (rawRect.Top + rawRect.Bottom) / 2;
                content.Append(CPDFWrapper.GetSelectText(document, PageIndex, new Point(rawRect.Left, middleY), new Point(rawRect.Right, middleY)));
            }
            return content.ToString();
        }
    }
}
