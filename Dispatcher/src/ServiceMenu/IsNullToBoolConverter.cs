/*
 * Converts any bound value to true when it is non-null and false when it is null. Converting back
 * always yields null.
 */
using System;
using System.Windows.Data;

namespace Dispatcher.ServiceMenu
{
    public class IsNullToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
