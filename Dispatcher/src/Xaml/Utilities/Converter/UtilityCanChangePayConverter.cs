/*
 * Converters for the meter rows that enable the pay checkbox, enable the edit button and set
 * visibility from a meter's state.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Dispatcher.Xaml.Utilities.Converter
{
    class UtilityCanChangePayConverter : IValueConverter
    {
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
	        // Bound to NeedToPay, so a null value locks the checkbox, and CounterList counts such
	        // meters as paying.
	        return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
          throw new NotSupportedException();
        }

        #endregion
    }

  public class UtilityCanEditConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      var util = value as Garvifen.Common.BusinessObjects.Utilities.Utility;
      // Editing is allowed only when the meter has at least one parameter that is visible and not
      // read-only.
      return util != null && util.Parameters != null && util.Parameters.Any(o => o.IsVisible && !o.IsReadOnly);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }

    class UtilityCanChangePayVisibilityConverter : IValueConverter
    {
      #region Implementation of IValueConverter

      public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
        // Same null test as UtilityCanChangePayConverter, mapped to Visible or Collapsed.
        return value != null ? Visibility.Visible : Visibility.Collapsed; 
      }

      public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
        throw new NotSupportedException();
      }

      #endregion
    }
}
