/*
 * Converts between device pixels, WPF device-independent units at 96 per inch and PDF points at 72
 * per inch, using the screen DPI read once in the static constructor. It also formats the current
 * time as a PDF date string. The Rect, Point and Size helpers apply the same per-number scaling to
 * each component.
 */
using System;
using System.Windows;

namespace MiveVo
{
    class Helpers
    {
        /// <summary>
        /// Set once, on first use of the class, from the non-public static SystemParameters.Dpi
        /// property through reflection.
        /// </summary>
        public static int Dpi { get; private set; }

        /// <summary>
        /// Multiplier from pixels to device-independent units: at 144 DPI it is 96/144, so 150
        /// pixels become 100.
        /// </summary>
        public static float ScaleDpi => 96f / Dpi;

        /// <summary>
        /// Pixels per PDF point: 96 DPI gives about 1.333.
        /// </summary>
        public static double ScaleFactor => Dpi / 72.0;

        public static double InvertScaleFactor => 72.0 / Dpi;
        static Helpers()
        {
            try
            {
                System.Reflection.BindingFlags bindingFlags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic;
                Dpi = (int)typeof(SystemParameters).GetProperty("Dpi", bindingFlags).GetValue(null, null);
            }
            catch (Exception)
            { 
            
            }
        }

        /// <summary>
        /// Builds a string of the form D:yyyyMMddHHmmss followed by the local UTC offset, such as
        /// +08'00' east of UTC, -05'00' west of it and Z00'00' at zero. Only the hour part of the
        /// offset is read, so the minutes are always written as 00.
        /// </summary>
        internal static string GetCurrentPdfTime()
        {
            var localTime = DateTime.Now;
            var TimeZoneOffset = TimeZoneInfo.Local.GetUtcOffset(localTime);
            int TimeZoneSecond = TimeZoneOffset.Hours;
            if (TimeZoneSecond > 0)
                return "D:" + localTime.ToString("yyyyMMddHHmmss") +
                    "+" + TimeZoneSecond.ToString("D2") + "'00'";
            else if (TimeZoneSecond < 0)
                return "D:" + localTime.ToString("yyyyMMddHHmmss") +
                    "-" + Math.Abs(TimeZoneSecond).ToString("D2") + "'00'";
            else
                return "D:" + localTime.ToString("yyyyMMddHHmmss") + "Z00'00'";
        }

        /// <summary>
        /// 获取与DPI无关的数值
        /// </summary>
        public static int GetDpiUnrelatedNum(int oldValue) => (int)(oldValue * ScaleDpi);
        /// <summary>
        /// 获取与DPI无关的数值
        /// </summary>
        public static double GetDpiUnrelatedNum(double oldValue) => (double)(oldValue * ScaleDpi);

        /// <summary>
        /// 获取与DPI相关的数值
        /// </summary>
        /// <param name="oldValue">与DPI无关的数值</param>
        public static double GetDpiRelatedNum(double oldValue) => oldValue / ScaleDpi;
        /// <summary>
        /// 获取与DPI无关的Rect
        /// </summary>
        public static Rect GetDpiUnrelatedRect(Rect oldValue) => new Rect(GetDpiUnrelatedNum(oldValue.Left), GetDpiUnrelatedNum(oldValue.Top), GetDpiUnrelatedNum(oldValue.Width), GetDpiUnrelatedNum(oldValue.Height));


        /// <summary>
        /// Turns a pixel rectangle into PDF points in two steps, first to device-independent units
        /// and then by 72/96. At 144 DPI, a 192-pixel width becomes 128 units and then 96 points.
        /// </summary>
        public static Rect GetRawRect(Rect oldValue)
        {
            var newValue = new Rect(GetDpiUnrelatedNum(oldValue.Left), GetDpiUnrelatedNum(oldValue.Top), GetDpiUnrelatedNum(oldValue.Width), GetDpiUnrelatedNum(oldValue.Height));
            return new Rect(newValue.Left * 72 / 96, newValue.Top * 72 / 96, newValue.Width * 72 / 96, newValue.Height * 72 / 96);
        }
        /// <summary>
        /// Applies the same two-step conversion as GetRawRect to a single point.
        /// </summary>
        public static Point GetRawPoint(Point oldPoint)
        {
            var newVlaue = GetDpiUnrelatedPoint(oldPoint);
            return new Point(newVlaue.X * 72 / 96, newVlaue.Y * 72 / 96);
        }
        /// <summary>
        /// 获取与DPI相关的Rect
        /// </summary>
        public static Rect GetDpiRelatedRect(Rect oldValue) => new Rect(GetDpiRelatedNum(oldValue.Left), GetDpiRelatedNum(oldValue.Top), GetDpiRelatedNum(oldValue.Width), GetDpiRelatedNum(oldValue.Height));
        /// <summary>
        /// 获取与DPI无关的Point
        /// </summary>
        public static Point GetDpiUnrelatedPoint(Point oldValue) => new Point(GetDpiUnrelatedNum(oldValue.X), GetDpiUnrelatedNum(oldValue.Y));
        /// <summary>
        /// 获取与DPI相关的Point
        /// </summary>
        public static Point GetDpiRelatedPoint(Point oldValue) => new Point(GetDpiRelatedNum(oldValue.X), GetDpiRelatedNum(oldValue.Y));
        /// <summary>
        /// 获取与DPI无关的Size
        /// </summary>
        public static Size GetDpiUnrelatedSize(Size oldValue) => new Size(GetDpiUnrelatedNum(oldValue.Width), GetDpiUnrelatedNum(oldValue.Height));
        /// <summary>
        /// 获取与DPI相关的Size
        /// </summary>
        public static Size GetDpiRelatedSize(Size oldValue) => new Size(GetDpiRelatedNum(oldValue.Width), GetDpiRelatedNum(oldValue.Height));
    }
}
