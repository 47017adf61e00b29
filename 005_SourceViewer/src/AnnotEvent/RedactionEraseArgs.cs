using System.Windows.Media;

namespace MiveVo.AnnotEvent
{
    /// <summary>
    /// Erase parameters
    /// </summary>
    public class RedactionEraseArgs : AnnotHandlerEventArgs
    {
        /// <summary>
        /// Border color.
        /// </summary>
        public Color LineColor;
        /// <summary>
        /// Background color.
        /// </summary>
        public Color BgColor;
        /// <summary>
        /// Brush width.
        /// </summary>
        public double LineWidth;
        /// <summary>
        /// Transparency.
        /// </summary>
        public double Transparency;
        /// <summary>
        /// Border dotted settings, if present, will replace brush width setting.
        /// </summary>
        public DashStyle LineDash;
        /// <summary>
        /// Whether there is background color.
        /// </summary>
        public bool HasBgColor;
        /// <summary>
        /// Constructor
        /// </summary>  
        public RedactionEraseArgs()
        {
            // Same defaults as SelectToolArgs, except that the event type is AnnotNone.
            EventType = AnnotArgsType.AnnotNone;
            // An empty DashStyle means a solid line, because SelectTool only applies dashes when
            // Dashes is non-empty.
            LineDash = new DashStyle();
            HasBgColor = true;
            LineColor = Color.FromRgb(0x31, 0x6a, 0xc5);
            BgColor = Color.FromRgb(0xd3, 0xe4, 0xf5);
            LineWidth = 1;
            // SelectTool turns this into alpha (byte)(0.55 * 255) = 140 for both colors.
            Transparency = 0.55;
        }
    }
}
