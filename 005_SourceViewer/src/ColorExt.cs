using System.Windows.Media;

namespace MiveVo
{
    internal static class ColorExt
    {
        /// <summary>
        /// The colour without its transparency
        /// </summary>
        public static Color GetRGBColor(this Color color)
        {
            return Color.FromRgb(color.R, color.G, color.B);
        }
    }
}
