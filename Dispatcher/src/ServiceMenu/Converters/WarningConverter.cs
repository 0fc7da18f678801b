/*
 * Builds the warning text shown before a collection from a multi-binding. values[0] is the printer
 * and values[1] a flag about the validator stacker, while the cash validator is read from
 * ModuleContext. Each problem adds one line, and an empty string means no warning.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Data;
using Dispatcher.Context;
using Interfaces.CashValidator;
using Interfaces.Printers;

namespace Dispatcher.ServiceMenu.Converters
{
    class WarningConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, 
                              object parameter, CultureInfo culture)
        {
            StringBuilder warningSB = new StringBuilder();
            ICashValidator cashValidator = ModuleContext.CashValidator;
            IPrinter printer = values[0] as IPrinter;
            // A null flag counts as false, so in that case the stacker warning appears.
            bool noCrashs = values[1] == null? false : (bool) values[1];

            // A missing printer, a closed one or one not in the Working state each give the
            // receipt warning.
            if (printer == null || !printer.IsOpen || printer.PrinterState != Interfaces.Printers.Enum.PrinterState.PrinterStateOnline)
            {
       
            warningSB.AppendLine("Принтер не підключений або не на зв'язку." +
                              " Чек інкасації може бути не роздрукований.");
            }

            if (cashValidator == null || !cashValidator.IsOpen)
            {
                warningSB.AppendLine("Купюроприймач не підключений або " +
                     "не на зв'язку. Можуть бути помилки при проведенні" +
                      " інкасації.");
            }

            // The stacker line needs a validator object but not an open one, so a closed validator
            // can produce both validator lines.
            if(cashValidator != null && !noCrashs)
            {
                warningSB.AppendLine("Стекер купюроприймача не знятий!");
            }

            return warningSB.ToString();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, 
                                    object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
