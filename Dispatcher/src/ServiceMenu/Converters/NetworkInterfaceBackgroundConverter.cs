/*
 * Three WPF converters for the network interface list. One picks a background colour from an
 * interface's state, one turns a bool into the active label, and one unwraps wrapper objects into
 * their interfaces.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Dispatcher.Context;
using Interfaces.Network;
using Interfaces.Network.Enums;

namespace Dispatcher.ServiceMenu.Converters
{
    class NetworkInterfaceBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var netInterface = value as INetworkInterface;

            if (netInterface != null)
            {
                // The interface the connection manager currently uses gets YellowGreen whatever
                // its status; static Equals also copes with a null current interface.
                if (Equals(ModuleContext.ConnectionManager.CurrentInterface, netInterface))
                {
                    return Colors.YellowGreen;
                }
                // Connecting and Disconnected give a transparent background; every other status
                // gives Salmon.
                switch (netInterface.Status)
                {
                    case NetworkStatus.Connecting:
                    case NetworkStatus.Disconnected:
                        return Colors.Transparent;
                    default:
                        return Colors.Salmon;
                }
            }

            // Anything that is not an interface, including null, gets WhiteSmoke.
            return Colors.WhiteSmoke;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    class NetworkStatusToHumanTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed true gives the active label; false, null and non-bool values give an
            // empty string.
            if (value is bool && (bool)value)
            {
                return "Активний";
            }
            return string.Empty;

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: ConvertBack throws.
            throw new NotSupportedException();
        }


    }

    class NetworkWrapperToInterfaceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var networkWrappers = value as System.Collections.Generic.IEnumerable<INetworkInterfaceWrapper>;
            if (networkWrappers != null)
            {
                // Select is deferred, so the wrappers are read only when the binding enumerates
                // the result, each yielding its Interface property.
                return networkWrappers.Select(o => o.Interface);
            }

            // Input that is not a sequence of wrappers gives null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
