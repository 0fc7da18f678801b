/*
 * Ends the kiosk program: it shuts the WPF application down (or the process, when there is none)
 * and, as the reason asks, starts the program again or has the operating system reboot or shut
 * down once the application has exited.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using Interfaces;

namespace Utilities
{
    public static class DispatcherController
    {
        public static void ShutdownDispatcher(ExitReason exitReason)
        {
            var application = Application.Current;
            if (application == null)
            {
                AfterExit(exitReason);
                Environment.Exit(0);
            }
            application.Dispatcher.Invoke(() =>
            {
                application.Exit += (sender, args) => AfterExit(exitReason);
                application.Shutdown();
            });
        }

        private static void AfterExit(ExitReason exitReason)
        {
            switch (exitReason)
            {
                case ExitReason.Restart:
                    Process.Start(Assembly.GetEntryAssembly().Location);
                    break;
                case ExitReason.OsReboot:
                    Process.Start("shutdown", "/r /t 0");
                    break;
                case ExitReason.OsShutdown:
                    Process.Start("shutdown", "/s /t 0");
                    break;
            }
        }
    }
}
