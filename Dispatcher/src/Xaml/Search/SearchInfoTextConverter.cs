/*
 * Picks the hint shown beside the search box from two bound values, a flag at index 0 and the
 * result sequence at index 1, and translates the chosen code through the module's language
 * context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dispatcher.Context;
using System.Windows.Data;

namespace Dispatcher.Xaml.Search
{
    internal class SearchInfoTextConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var triggered = (bool)values[0];
            var results = values[1] as IEnumerable<SearchItem>;
            var code = 0;
            // Before a search runs, code 1235 is chosen only when no converter parameter is given;
            // after a search, null or empty results choose 1236; otherwise, or without a language
            // context, the text is empty.
            if (!triggered)
            {
                if (parameter == null)
                {
                    code = 1235;
                }
            }
            else if (results == null || !results.Any())
            {
                code = 1236;
            }

            var languageContext = ModuleContext.LanguageContext;
            if (languageContext == null || code == 0)
            {
                return string.Empty;
            }

            return languageContext.Translate(code);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
