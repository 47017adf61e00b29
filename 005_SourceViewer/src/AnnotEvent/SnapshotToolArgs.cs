using System.Windows;
using System.Windows.Media;

namespace MiveVo.AnnotEvent
{
    /// <summary>
    /// Snapshot tool parameters
    /// </summary>
    public class SnapshotToolArgs : AnnotHandlerEventArgs
    {
        public Color LineColor;
        public Color BgColor;
        public double LineWidth;
        public double Transparency;
        public DashStyle LineDash;
        public bool HasBgColor;

        public SnapshotToolArgs()
        {
            EventType = AnnotArgsType.SnapshotTool;
            LineDash = new DashStyle();
        }
    }

    /// <summary>
    /// Snapshot tool parameters, with a tool panel shown beside the selected area
    /// </summary>
    public class SnapshotEditToolArgs : AnnotHandlerEventArgs
    {
        public Color LineColor;
        public Color BgColor;
        public double LineWidth;
        public double Transparency;
        public DashStyle LineDash;
        public bool HasBgColor;
        public Color ControlPointColor;
        public Color HighLightColor;
        /// <summary>
        /// Panel shown beside the selected area when drawing has finished
        /// </summary>
        public FrameworkElement ToolPanel;
        internal SnapshotWithEditTool SnapshotEdit;

        public SnapshotEditToolArgs()
        {
            EventType = AnnotArgsType.SnapshotWithEditTool;
            LineDash = new DashStyle();
        }
    }
}
