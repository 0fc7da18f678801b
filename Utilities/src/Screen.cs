/*
 * Number of monitors attached to the desktop.
 */
using System.Runtime.InteropServices;

namespace Utilities
{
    public static class Screen
    {
        private const int SM_CMONITORS = 80;

        public static int ScreensCount
        {
            get { return GetSystemMetrics(SM_CMONITORS); }
        }

        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int index);
    }
}
