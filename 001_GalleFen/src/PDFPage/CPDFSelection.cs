/*
 * Records a rectangle selected on a page, identified either by a CPDFPage or by a page index; each
 * constructor sets one of the two and leaves the other at its default.
 */
using System.Windows;

namespace GalleFen.PDFPage
{
    internal class CPDFSelection
    {
        public CPDFPage Page { get; private set; }

        public Rect Bounds { get; private set; }

        public int PageIndex { get; private set; }

        public string SelectedString { get; private set; }

        public CPDFSelection(CPDFPage page, Rect bounds)
        {
            this.Page = page;
            this.Bounds = bounds;
        }

        public CPDFSelection(int pageIndex, Rect bounds)
        {
            this.PageIndex = pageIndex;
            this.Bounds = bounds;
        }
    }
}
