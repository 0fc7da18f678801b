/*
 * Decides whether a validator-specific element is shown by comparing the bound value's string form
 * with validator names.
 */
namespace Dispatcher.ServiceMenu.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    using Dispatcher.Context;

    using Interfaces.CashValidator.Enums;

    public class SecureModeVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return Visibility.Collapsed;
            }

            // FonSG26 is shown only when the configured validator is Glory2toX; otherwise it falls
            // through to the check below and collapses.
            if (value.ToString() == Validators.FonSG26.ToString())
            {
                if (ModuleContext.Settings.ValidatorSettings.SelectedValidator == 
                    Validators.Glory2toX.ToString())
                {
                    return Visibility.Visible;
                }
            }

            // Glory2toX is always visible; every other value collapses.
            return value.ToString() == Validators.Glory2toX.ToString() 
                        ? Visibility.Visible 
                        : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: ConvertBack returns null.
            return null;
        }
    }
}
