/*
 * Tracks a page and annotation index, both -1 until set, plus a click flag.
 */
using System;
using System.Windows;

namespace MiveVo.PdfViewer
{
    internal class TabHighlight
    {
        public int PageIndex { get; set; } = -1;
        public int AnnotIndex { get; set; } = -1;

        public Boolean NeedHitClick { get; set; } = false;
    }
}
