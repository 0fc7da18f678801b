/*
 * Multi-binding converter that fills the template string in values[0] with the UtilityParameter
 * list in values[1]. It returns the template unchanged when the list is missing or empty, and it
 * only works one way.
 */
using Garvifen.Common.BusinessObjects.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace Dispatcher.Xaml.Utilities.Converter
{
  public class UtilityParamsSubstituteConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Any value in values[0] that is not a string is treated as null.
      string str = values[0] as string;
      List<UtilityParameter> list = values[1] as List<UtilityParameter>;
      if (list != null && list.Any<UtilityParameter>())
        return UtilityConverterHelper.Substitute(str, list);
      return str;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
