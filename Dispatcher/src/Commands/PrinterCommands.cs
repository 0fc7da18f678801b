/*
 * Exposes static relay commands that a settings screen binds to. They test-print, reinitialise and
 * search receipt printers, cancel every job in every local print queue, and add or remove printer
 * entries in the configured settings. The static constructor wires each command to a private
 * method, and the printer commands enable only for an open IPrinter passed as the parameter.
 * Settings and the payment receiver are resolved from DependencyManager on every access, so when
 * either is not registered, add, remove and search do nothing.
 */
using System;
using System.Printing;
using System.Threading;
using Dispatcher.Context;
using Dispatcher.Controls.Commands;
using Dispatcher.Properties;
using Interfaces.PaymentReceiver;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using log4net;
using Garvifen.Common.BusinessObjects.Printers;
using SettingsConfig;
using Utilities;

namespace Dispatcher.Commands
{
    public static class PrinterCommands
    {
        #region Внутренние поля

        private static readonly ILog Logger = LogManager.GetLogger(typeof (PrinterCommands));
        /// <summary>
        /// Guards TestPrinter so only one test print runs at a time. It is taken with TryEnter, so
        /// a second request is dropped rather than queued.
        /// </summary>
        private static object lockTestCommand = new object();

        #endregion

        #region Команды

        public static RelayCommand Test { get; set; }
        public static RelayCommand ReInit { get; set; }
        public static RelayCommand ClearQueue { get; set; }
        public static RelayCommand Search { get; set; }
        public static RelayCommand Add { get; set; }
        public static RelayCommand Remove { get; set; }

        #endregion

        static PrinterCommands()
        {
            // A parameter that is not an IPrinter becomes null through the cast, which
            // CanWorkWithPrinter treats as disabled.
            Test = new RelayCommand((o) => TestPrinter(o as IPrinter), (o) => CanWorkWithPrinter(o as IPrinter));
            ReInit = new RelayCommand((o) => ReinitPrinter(o as IPrinter), (o) => CanWorkWithPrinter(o as IPrinter));
            ClearQueue = new RelayCommand((o) => ClearPrinterQueue());
            Search = new RelayCommand((o) => SearchPrinters());
            Add = new RelayCommand((o) => AddPrinter());
            Remove = new RelayCommand((o) => RemovePrinter(o as PrinterTypeSettings), (o) => CanRemove);
        }

        #region Свойства

        public static bool CanRemove
        {
            // True only when settings are registered and at least one printer entry exists, so
            // Remove disables on an empty list.
            get { return Settings != null && Settings.PrintersSettings.Printers.Count > 0; }
        }

        private static IPaymentsReceiver PaymentReceiver
        {
            get { return DependencyManager.Resolve<IPaymentsReceiver>(); }
        }

        private static SettingsConfig.Settings Settings
        {
            get { return DependencyManager.Resolve<Settings>(); }
        }

        #endregion

        private static void SearchPrinters()
        {
            if (PaymentReceiver != null)
                PaymentReceiver.SearchPrinters();
        }

        private static void AddPrinter()
        {
            if (Settings != null)
                Settings.PrintersSettings.Printers.Add(new PrinterTypeSettings());
        }

        private static void RemovePrinter(PrinterTypeSettings printer)
        {
            if (Settings != null && printer != null)
                Settings.PrintersSettings.Printers.Remove(printer);
        }

        private static bool CanWorkWithPrinter(IPrinter testPrinter)
        {
            return testPrinter != null && testPrinter.IsOpen;
        }

        /// <summary>
        /// Тестовая печать принтера.
        /// </summary>
        /// <param name="testPrinter">Принтер для тестовой печати.</param>
        private static void TestPrinter(IPrinter testPrinter)
        {
            // TryEnter does not wait: if another test print holds the lock, this call logs and
            // returns at once.
            if (Monitor.TryEnter(lockTestCommand))
            {
                try
                {
                    // This early return still runs the finally block, so CanTestPrint is restored
                    // and the lock released even when the printer is not ready.
                    if (testPrinter.PrinterState != PrinterState.PrinterStateOnline)
                    {
                        Logger.InfoFormat("Тестовая печать невозможна, состояние принтера {0}", testPrinter.PrinterState);
                        return;
                    }

                    Logger.InfoFormat("Начата тестовая печать");

                    // Cleared for the length of the print; the finally block sets it back after
                    // success, failure or early return.
                    ModuleContext.PaymentsReceiver.CanTestPrint = false;

// ReSharper disable once AssignNullToNotNullAttribute
                    testPrinter.PrintText(Resources.TestPrint, true);
                    testPrinter.FullCuttingPaper();

                    //задержка, чтобы успело отобразиться на принтере, иначе проверяем статус, а он еще "печатает"
                    System.Threading.Thread.Sleep(1000);

                    Logger.InfoFormat("Закончена тестовая печать");
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message);
                }
                finally
                {
                    ModuleContext.PaymentsReceiver.CanTestPrint = true;

                    Monitor.Exit(lockTestCommand);
                }
            }
            else
            {
                Logger.InfoFormat("Не удалось получить блокировку");
            }
        }

        private static void ClearPrinterQueue()
        {
            try
            {
                var printServer = new LocalPrintServer();

                // Every queue on the local print server is visited and each job found is
                // cancelled; an exception on any queue stops the loop and skips the remaining
                // queues.
                foreach (var queue in printServer.GetPrintQueues())
                {
                    if (queue == null) continue;

                    // Refresh reloads the queue's data before its job list is read.
                    queue.Refresh();

                    foreach (var job in queue.GetPrintJobInfoCollection())
                    {
                        job.Cancel();
                    }
                }
            }
            catch (Exception e) { Logger.Error(e.Message); }
        }

        private static void ReinitPrinter(IPrinter testPrinter)
        {
            try
            {
                // Close, Open and Init run in that order; if one throws, the later steps are
                // skipped and only the exception message is logged.
                testPrinter.Close();
                testPrinter.Open();
                testPrinter.Init();
            }
            catch (Exception e) { Logger.Error(e.Message); }
        }
    }
}
