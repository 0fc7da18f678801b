/*
 * One-way converter that turns a zone list into a legend. It copies the zones into a new list and
 * appends two extra entries, for inactive and for selected seats, colored from the two brush
 * properties and given translated descriptions. Any value that is not an IEnumerable<Zone> passes
 * through unchanged, and converting back is not supported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Dispatcher.Context;
using Garvifen.Common.BusinessObjects.Entertainments;

namespace Dispatcher.Xaml.BratavexUni.Converters
{
    class ZoneExtenderConverter : IValueConverter
    {
        public SolidColorBrush SelectedSeatBrush { get; set; }

        public SolidColorBrush InactiveSeatBrush { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IEnumerable<Zone>)
            {
                // The source collection is copied, not changed, and the two legend entries always
                // come last.
                return new List<Zone>(value as IEnumerable<Zone>)
                {
                    new Zone
                    {
                        SeatsColor = InactiveSeatBrush.Color,
                        Description = ModuleContext.LanguageContext.Translate(1476)
                        
                    },
                    new Zone
                    {
                        SeatsColor = SelectedSeatBrush.Color,
                        Description = ModuleContext.LanguageContext.Translate(1477)
                        
                    }
                };
            }
            return value;
        }
    
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    
    }
}
