using System.Collections.Generic;

namespace MiveVo.PdfViewer
{
    /// <summary>
    /// Visual children of the pages viewer in drawing order (the viewer orders it when adding)
    /// </summary>
    internal class OrderList<T> : List<T>
    {
        /// <summary>
        /// Adds the item first, below the others
        /// </summary>
        public void AddPrior(T item)
        {
            Insert(0, item);
        }
    }
}
