/*
 * Holds the application's saved settings as plain field-based classes with defaults. It also
 * provides Helpers, a static converter between device pixels, 96-per-inch units and 72-per-inch
 * points. Helpers reads the system DPI once, in its static constructor, and every conversion
 * method derives its factor from that single value, so all results depend on that lookup. The
 * settings groups are separate objects nested inside APPSettingProperties, and each is created
 * with its defaults when the parent is constructed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using MiveVo;

namespace PDFSettings
{
    /// <summary>
    /// Root settings object; every field is public and preinitialized, so a new instance already
    /// carries complete defaults and every list starts empty rather than null.
    /// </summary>
    public class APPSettingProperties
    {
        public DescriptionPropertyClass Description = new DescriptionPropertyClass();
        public InitialVIewPropertyClass InitialVIew = new InitialVIewPropertyClass();
        public AnnotatePropertyClass Annotate = new AnnotatePropertyClass();
        public int DateMode = 0;
        public int TabSelectedIndex = 0;
        public int RecentFileListMode = 0;
        public List<Color> CustomColorList = new List<Color>();
        public string CustomAuthor = "PDF Reader Pro";
        public bool IsFixed = true;
        public List<string> NeedToDeletePath = new List<string>();
        public List<string> CustomStampFilePathLists = new List<string>();
        public List<string> SignatureFilePathLists = new List<string>();

        /// <summary>
        /// Captured once from the current UI culture when the instance is created, and not re-read
        /// later.
        /// </summary>
        public string culture = CultureInfo.CurrentUICulture.ToString();
        public List<string> NeedToOpenFileList = new List<string>();
    }

    public class DescriptionPropertyClass
    {
        /// <summary>
        /// Author
        /// </summary>
        private string author = "PDF Reader Pro";
        public string Author
        {
            get { return author; }
            set { author = value; }
        }

        public int OpenDocumentMode = 1;

        public int HideOpenTabWindow = 0;

        public ViewMode DefualtLayout = ViewMode.SingleContinuous;

        public FitMode NewDocumentFitMode = FitMode.FitSize;

        public ViewMode DefualtLayoutInFullScreen = ViewMode.SingleContinuous;

        public bool IsRememberLastPageViewed = true;

        public bool IsOpenLastFilesAtStart = false;
        public bool IsOpenPanelOnlyforOutline;
    }

    public class InitialVIewPropertyClass
    {
        public string Background = "#DBDDE5";
    }

    public class AnnotatePropertyClass
    {
        public string TextFontFamaily = "Helvetica";
        public int TextAlign = 0;

        public string AnchoredFamaily = "Helvetica";

    }

    class Helpers
    {
        /// <summary>
        /// Set only by the static constructor; if the reflection lookup throws, the exception is
        /// swallowed and Dpi keeps the int default of zero.
        /// </summary>
        public static int Dpi { get; private set; }
        /// <summary>
        /// Factor from device pixels to 96-per-inch units: at 144 DPI it is 96/144, about 0.667.
        /// </summary>
        public static float ScaleDpi => (float)96 / Dpi;

        /// <summary>
        /// Device pixels per point: at 144 DPI this is 144/72 = 2.0, and InvertScaleFactor is its
        /// reciprocal, 0.5.
        /// </summary>
        public static double ScaleFactor => Dpi / 72.0d;
        public static double InvertScaleFactor => 72.0d / Dpi;

        // Constructors
        static Helpers()
        {
            try
            {
                // Dpi is a non-public static property of SystemParameters, so it can only be
                // reached through reflection with these flags.
                System.Reflection.BindingFlags bf = System.Reflection.BindingFlags.NonPublic |
                                                    System.Reflection.BindingFlags.Static;
                Dpi = (int)typeof(SystemParameters).GetProperty("Dpi", bf).GetValue(null, null);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Multiplies by ScaleDpi and truncates toward zero: at 144 DPI, 301 becomes 200.67 and
        /// then 200.
        /// </summary>
        public static int GetDpiUnrelatedNum(int oldValue)
        {
            return (int)(oldValue * Helpers.ScaleDpi);
        }
        public static double GetDpiUnrelatedNum(double oldValue)
        {
            return (double)(oldValue * Helpers.ScaleDpi);
        }
        /// <summary>
        /// Inverse of GetDpiUnrelatedNum: divides by ScaleDpi, so at 144 DPI a value of 200 becomes
        /// 300.
        /// </summary>
        public static double GetDpiRelatedNum(double oldValue)
        {
            return oldValue / Helpers.ScaleDpi;
        }
        public static Rect GetDpiUnrelatedRect(Rect oldValue)
        {
            return new Rect(
                Helpers.GetDpiUnrelatedNum(oldValue.Left),
                Helpers.GetDpiUnrelatedNum(oldValue.Top),
                Helpers.GetDpiUnrelatedNum(oldValue.Width),
                Helpers.GetDpiUnrelatedNum(oldValue.Height)
                );
        }

        /// <summary>
        /// Converts device pixels to points in two steps, first to 96-per-inch units and then by
        /// 72/96: at 144 DPI a left edge of 144 becomes 96 and then 72, which is one inch.
        /// </summary>
        public static Rect GetRawRect(Rect oldValue)
        {
            var UiRect = new Rect(
                 Helpers.GetDpiUnrelatedNum(oldValue.Left),
                 Helpers.GetDpiUnrelatedNum(oldValue.Top),
                 Helpers.GetDpiUnrelatedNum(oldValue.Width),
                 Helpers.GetDpiUnrelatedNum(oldValue.Height)
                 );
            return new Rect(
                 UiRect.Left * 72 / 96,
                 UiRect.Top * 72 / 96,
                 UiRect.Width * 72 / 96,
                 UiRect.Height * 72 / 96
                 );
        }
        public static Rect GetDpiRelatedRect(Rect oldValue)
        {
            return new Rect(
                Helpers.GetDpiRelatedNum(oldValue.Left),
                Helpers.GetDpiRelatedNum(oldValue.Top),
                Helpers.GetDpiRelatedNum(oldValue.Width),
                Helpers.GetDpiRelatedNum(oldValue.Height)
                );
        }
        public static Point GetDpiUnrelatedPoint(Point oldValue)
        {
            return new Point(
                Helpers.GetDpiUnrelatedNum(oldValue.X),
                Helpers.GetDpiUnrelatedNum(oldValue.Y)
                );
        }
        public static Point GetDpiRelatedPoint(Point oldValue)
        {
            return new Point(
                Helpers.GetDpiRelatedNum(oldValue.X),
                Helpers.GetDpiRelatedNum(oldValue.Y)
                );
        }
        public static Size GetDpiUnrelatedSize(Size oldValue)
        {
            return new Size(
                Helpers.GetDpiUnrelatedNum(oldValue.Width),
                Helpers.GetDpiUnrelatedNum(oldValue.Height)
                );
        }
        public static Size GetDpiRelatedSize(Size oldValue)
        {
            return new Size(
                Helpers.GetDpiRelatedNum(oldValue.Width),
                Helpers.GetDpiRelatedNum(oldValue.Height)
                );
        }

    }
}
