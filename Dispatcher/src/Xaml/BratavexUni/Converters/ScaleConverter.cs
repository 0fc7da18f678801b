/*
 * Converts a double into the constant divided by it, in one direction only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Dispatcher.Xaml.BratavexUni.Converters
{
    public class ScaleConverter : IValueConverter
    {
        private const double Coefficient = 3;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var val = (double)value;
            // With a constant of 3, a value of 1.5 gives 2 and a value of 6 gives 0.5.
            return Coefficient / val;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
