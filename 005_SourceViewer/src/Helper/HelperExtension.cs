using System.Windows;
using MiveVo.PdfViewer;

namespace MiveVo.Helper
{
    /// <summary>
    /// Extension forms of the viewer's helpers
    /// </summary>
    internal static class HelperExtension
    {
        public static double GetDpiRelatedNum(this double value)
        {
            return Helpers.GetDpiRelatedNum(value);
        }

        public static Point CalcAnglePoint(this Point currentPoint, Point startPoint, Rect pageBound)
        {
            return MeasureSetting.CalcAnglePoint(currentPoint, startPoint, pageBound);
        }
    }
}
