/*
 * Provides a one-way WPF value converter that makes a width 8 units smaller, never below 0.
 */
namespace MiveVo {
    #region Using Directives

    using MiveVo.AnnotEvent;
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media.Effects;
    using MiveVo.PdfViewer;

    #endregion

    internal class StickyPopupWidthConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and non-double values give 0; a double of 100 gives 92, and one of 5 is clamped
            // to 0.
            if (value == null)
            {
                return 0;
            }
            else if (value is double)
            {
                double outdata = (double)value;
                outdata -= 8;
                return Math.Max(0, outdata);
            }
            return 0;
        }

        /// <summary>
        /// Only conversion from source to target is supported, so binding back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
