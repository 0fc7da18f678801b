/*
 * Finds the configured receipt printers. For each entry in the printer settings it searches this
 * assembly for concrete IPrinter types, creates each candidate with the configured port or Windows
 * printer name and opens it. The first candidate that opens is used, and the entry's settings are
 * then applied to it. SearchPrinters yields printers lazily, and SearchEnded is raised only after
 * the caller has enumerated them all, posted through the synchronization context current at that
 * point.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Printing;
using System.Reflection;
using Interfaces.Printers;
using SettingsConfig;
using SettingsConfig.Annotations;
using Garvifen.Common.BusinessObjects.Printers;
using PrintersManager.Printers.WindowsPrinters;
using Utilities;
using log4net;

namespace PrintersManager {
    /// <summary>
    /// Класс для определения печатающих устройств
    /// </summary>
    internal class PrinterFactory : IPrinterFactory {
        
        #region Properties

        /// <summary>
        /// Получить настройки печатающих устройств
        /// </summary>
        protected Settings Settings => DependencyManager.Resolve<Settings>();

        #endregion

        #region Fields
        /// <summary>
        /// Detection failures are logged here and never thrown to the caller.
        /// </summary>
        protected readonly ILog Logger = LogManager.GetLogger("PrinterFactoryNew");
        
        #endregion

        #region Methods

        /// <summary>
        /// With PrinterType.Unknown every concrete IPrinter in the assembly is a candidate, otherwise
        /// only the type whose name equals the enum value. A plain WindowsPrinter is built with the
        /// printer name, its subclasses with no arguments and other types with the port. A
        /// candidate that fails is logged and the next is tried; null is returned when none opens.
        /// </summary>
        [CanBeNull]
        protected IPrinter GetPrinter(PrinterType printerType, string port = null, string printerName = null) {
            try {
                var types = Assembly.GetExecutingAssembly().GetTypes().Where(type =>
                    type.GetInterfaces().Contains(typeof (IPrinter))
                    && !type.IsAbstract
                    && (printerType == PrinterType.Unknown || type.Name == printerType.ToString()));

                foreach (var type in types) {
                    try {
                        Logger.InfoFormat("Поиск принтера...{0}", printerType);
                        IPrinter printer;
                        if (type == typeof(WindowsPrinter))
                        { 
                            printer = Activator.CreateInstance(type, printerName) as IPrinter;
                        }
                        else
                        {
                            if(type.IsSubclassOf(typeof(WindowsPrinter)))
                                printer = Activator.CreateInstance(type) as IPrinter;
                            else
                                printer = Activator.CreateInstance(type, port) as IPrinter;
                        }

                        if (printer == null) {
                            Logger.InfoFormat("Принтер {0} не найден", type.Name);
                            continue;
                        }
                        // If Open throws, the exception is logged below and the next candidate
                        // type is tried.
                        printer.Open();
                        Logger.InfoFormat(
                            "Принтер найден. Производитель: {0}. Модель: {1}. Серийный номер: {2}. Версия встроенного ПО: {3}. Подключен на {4}",
                            printer.ManufacturerName, printer.ModelName, printer.SerialNumber,
                            printer.FirmwareVersion, printer.PortName);
                        return printer;
                    }
                    catch (PrinterException printerException) {
                        Logger.InfoFormat("Принтер {0} не найден ({1})", type.Name,
                            printerException.StatusCode);
                    }
                    catch (Exception exception) {
                        Logger.InfoFormat("Ошибка при определении принтера {0} ({1})", type.Name,
                            exception.Message);
                    }
                }
            }
            catch (Exception exception) {
                Logger.Error("Ошибка при определении принтеров", exception);
            }
            return null;
        }

        /// <summary>
        /// Null settings leave the printer's defaults. UseCommands and Encoding apply only to a
        /// plain WindowsPrinter, not to its subclasses; an unknown encoding name is logged and the
        /// printer keeps its default encoding.
        /// </summary>
        private void ApplySettings(IPrinter printer, PrinterTypeSettings settings)
        {
            if (settings == null)
            {
                return;
            }
            
            printer.CuttAfterPrint = settings.CutAfterPrint;
            printer.PrinterTextAsImage = settings.PrintAsImage;
            printer.CheckStatus = settings.CheckStatus;
            printer.FontSettings.CharSize = settings.CharSize;

            if (printer is WindowsPrinter && !printer.GetType().IsSubclassOf(typeof(WindowsPrinter)))
            {
                ((IWindowsPrinter)printer).UseCommands = settings.UseCommands;

                if (!string.IsNullOrEmpty(settings.Encoding))
                {
                    try
                    {
                        printer.DefaultEncoding = System.Text.Encoding.GetEncoding(settings.Encoding);
                    }
                    catch (ArgumentException exception)
                    {
                        Logger.Error(string.Format("Неизвестная кодировка принтера: {0}", settings.Encoding), exception);
                    }
                }
            }
        }

        public event EventHandler SearchEnded;

        /// <summary>
        /// Поиск принтеров
        /// </summary>
        [CanBeNull]
        public IEnumerable<IPrinter> SearchPrinters() {
            Logger.Debug("Определение принтеров...");
            // Entries whose printer is not found are skipped, so fewer printers than configured
            // entries may be returned.
            foreach (var printerTypeSettings in Settings.PrintersSettings.Printers) {
                var printer = GetPrinterBySettings(printerTypeSettings);
                if (printer == null) {
                    continue;
                }
                yield return printer;
            }
            // Reached only when enumeration runs to the end; the callback runs on the captured
            // context, e.g. the UI thread in Windows Forms.
            AsyncOperationManager.CreateOperation(null).Post(SearchCompletedCallback, null);
        }

        private void SearchCompletedCallback(object sender) {
            if (SearchEnded != null) {
                // The event is raised with a null sender.
                SearchEnded(null, EventArgs.Empty);
            }
        }

        private IPrinter GetPrinterBySettings(PrinterTypeSettings settings = null) {
            var printerType = PrinterType.Unknown;
            string port = null;
            string name = null;

            if (settings != null) {
                // An explicit type or port takes precedence over the last used one; with no
                // settings every type is tried with null port and name.
                printerType = settings.PrinterType != PrinterType.Unknown ? settings.PrinterType : settings.LastUsedPrinterType;
                port = settings.PortName ?? settings.LastUsedPortName;
                name = settings.Name;
            }
            var result = GetPrinter(printerType, port, name);
            if (result != null) {
                ApplySettings(result, settings);
            }
            return result;
        }

        #endregion
    }
}
