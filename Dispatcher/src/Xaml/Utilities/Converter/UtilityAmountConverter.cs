/*
 * Shows a meter's amount by evaluating its formula with no particular parameter.
 */
namespace Dispatcher.Xaml.Utilities.Converter
{
  using System;
  using System.Windows.Data;
  using Garvifen.Common.BusinessObjects.Utilities;

  public class UtilityAmountConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // A value that is not a Utility throws InvalidCastException.
      return UtilityConverterHelper.CalculateFormula((Utility)value,null);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
