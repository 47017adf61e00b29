using System.Windows.Media;

namespace MiveVo
{
    /// <summary>
    /// Pens and brushes shared by the PDF-edit visuals and tools
    /// </summary>
    internal static class CommonDrawData
    {
        public static Pen ActivePen = new Pen(new SolidColorBrush(Color.FromRgb(71, 126, 222)), 1);
        public static Pen MovePen = new Pen(new SolidColorBrush(Color.FromRgb(71, 126, 222)), 1) { DashStyle = DashStyles.Dash };
        public static SolidColorBrush ActiveBrush = new SolidColorBrush(Color.FromArgb(0x46, 71, 126, 222));
        public static SolidColorBrush MoveBrush = new SolidColorBrush(Color.FromArgb(0x46, 70, 130, 180));
        public static SolidColorBrush CoverBrush = new SolidColorBrush(Color.FromArgb(0x46, 70, 130, 180));
        /// <summary>
        /// Whether guide lines follow a moved edit area
        /// </summary>
        public static bool DrawGuidesLine = true;
    }
}
