/*
 * Positions for the main window on the primary screen: centred across, at the top or at the
 * bottom of the screen, or centred both ways. Sizes are in WPF device-independent units.
 */
using System.Windows;

namespace Utilities
{
    public static class Location
    {
        public static Point DockToTop(double width, double height)
        {
            return new Point((SystemParameters.PrimaryScreenWidth - width) / 2, 0);
        }

        public static Point DockToBottom(double width, double height)
        {
            return new Point((SystemParameters.PrimaryScreenWidth - width) / 2, SystemParameters.PrimaryScreenHeight - height);
        }

        public static Point Center(double width, double height)
        {
            return new Point((SystemParameters.PrimaryScreenWidth - width) / 2, (SystemParameters.PrimaryScreenHeight - height) / 2);
        }
    }
}
