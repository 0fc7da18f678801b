/*
 * Shows a question mark in place of an amount while an error text is present; otherwise it shows
 * the amount as it is.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Dispatcher.Xaml
{
    /// <summary>
    /// Expects the amount at index 0 and the error text at index 1; at least two values are
    /// required.
    /// </summary>
    public class ComissionConverter  : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var error = values[1];

            // A null or empty error text lets the amount through; for example, ("98", "") gives
            // "98".
            if (error != null && error.ToString().Length > 0)
                return "?";

            return values[0];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only: nothing is written back to the sources.
            return new object[] { };
        }
    }
}
