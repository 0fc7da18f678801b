/*
 * Converts a double into a boolean that is true while the value stays below 2.8, in one direction
 * only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Dispatcher.Xaml.BratavexUni.Converters
{
    public class ScalingEnabledConverter : IValueConverter
    {
        private const double Coefficient = 2.8;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var val = (double)value;
            // The comparison is strict: 2.7 gives true and 2.8 gives false.
            return val < Coefficient ;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
