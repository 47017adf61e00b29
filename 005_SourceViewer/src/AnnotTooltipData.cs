using MiveVo.PdfViewer;
using System;
using System.Windows;

namespace MiveVo
{
    /// <summary>
    /// Annotation prompt data
    /// </summary>
    public class TooltipData
    {
        /// <summary>
        /// The content of the annotation prompt.
        /// </summary>
        public string Tooltip { get; internal set; }

        /// <summary>
        /// Whether to show the annotation prompt, if False, the control area displays but no content is displayed.
        /// </summary>
        public Boolean ShowTooltip { get; internal set; } = false;

        /// <summary>
        /// Actual location.
        /// </summary>
        public Rect PaintRect { get; internal set; }

        /// <summary>
        /// Starts null. Together with ShowTooltip defaulting to false, a fresh instance has no
        /// content to show.
        /// </summary>
        internal VisualElement TooltipAnnot { get; set; } = null;
    }
}
