/*
 * Inverts a bool into visibility for bindings: true collapses the element and false shows it.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;

namespace MibeLix
{
    /// <summary> Convert TorF to hide/show. </summary>
    [ValueConversion(typeof(Boolean), typeof(Visibility))]
    public class BoolToVisRev : IValueConverter
    {
        /// <summary>
        /// Unboxing a null or non-bool value throws.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            => ((bool)value == true ? Visibility.Collapsed : Visibility.Visible);

        /// <summary>
        /// Returns null, so two-way bindings cannot write back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            => null;
    }
}
