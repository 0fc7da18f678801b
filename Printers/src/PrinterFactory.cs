/*
 * Chooses and opens the terminal's receipt printers from the settings. The public
 * SearchFirstPrinter reads the default printer entry and tries either the configured type and port
 * or the last printer that worked. If that attempt fails, it wipes the remembered printer and
 * retries once in full auto mode. GetPrinter does the probing: it constructs each brand class,
 * calls Open, and returns the first one that succeeds. The second printer is searched only by its
 * configured type, and its type is excluded from the first search, unless both have the same
 * type, so one device is not claimed twice. SearchPrinters runs both searches lazily and then
 * posts SearchEnded through the captured synchronization context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Garvifen.Common.BusinessObjects.Printers;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using log4net;
using Printers.Printers.WindowsPrinter;
using SettingsConfig;
using SettingsConfig.Sections;
using Utilities;
using PrinterType = Garvifen.Common.BusinessObjects.Printers.PrinterType;

namespace Printers
{
    /// <summary>
    /// Keeps no detection state of its own; the remembered printer lives in the settings file and
    /// is written through SaveLastPrinter.
    /// </summary>
    internal class PrinterFactory : IPrinterFactory
    {
        protected readonly ILog Logger = LogManager.GetLogger("PrinterFactory");

        /// <summary>
        /// Событие наступающее по завершению поиска принтера
        /// </summary>
        public event EventHandler SearchEnded;
        
        /// <summary>
        /// Matches the SendOrPostCallback shape so SearchPrinters can post it; the state argument
        /// is ignored and the event is raised with a null sender.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId="0#")]
        private void SearchCompletedCallback(object sender)
        {
            // With no subscribers the posted callback does nothing.
            if (SearchEnded != null)
                SearchEnded(null, EventArgs.Empty);
        }

        /// <summary>
        /// Настройки
        /// </summary>
        protected Settings Settings
        {
            get
            {
                // Resolved from DependencyManager on every read, so nothing here caches settings
                // and each search sees the current instance.
                return DependencyManager.Resolve<Settings>();
            }
        }

        /// <summary>
        /// Настройки принтеров
        /// </summary>
        protected PrintersSettings PrintersSettings
        {
            get
            {
                return Settings.PrintersSettings;
            }
        }

        /// <summary>
        /// Метод для определения первого принтера
        /// </summary>
        /// <returns>Базовый класс принтера</returns>
        public IPrinter SearchFirstPrinter()
        {
            // DefaultPrinter is the first printer's entry; the second printer is read from
            // Printers[1].
            PrinterTypeSettings defaultPrinter = PrintersSettings.DefaultPrinter;

            string typeName = defaultPrinter.Type;
            string port = defaultPrinter.Port;
            string printerName = defaultPrinter.Name;
            // Enum.Parse is case sensitive and throws for a name that is not a PrinterType member,
            // so a mistyped Type stops the search before any probing; an empty Type becomes
            // Unknown.
            PrinterType printerType = GetPrinterFromString(typeName);

            // An empty port becomes Auto, which GetPrinter turns back into null so the brand
            // classes pick their own port. Because of this the first attempt never has an empty
            // port, so a failure always leads to one automatic retry rather than an immediate
            // exception.
            if (String.IsNullOrEmpty(port))
                port = "Auto";

            // Gives Unknown when nothing is remembered or the stored name is not a PrinterType.
            PrinterType lastPrinter = GetLastPrinterName();

            Logger.InfoFormat("Определение принтеров...{0}", printerType == PrinterType.Unknown ? String.Empty : printerType.ToString());
            // Either returns an opened printer or throws PrinterException, so the logging below
            // can read its properties.
            IPrinter firstPrinter = SearchFirstPrinter(printerType, port, printerName, lastPrinter);
            Logger.InfoFormat("Принтер 1. Производитель: {0}. Модель: {1}. Серийный номер: {2}. Версия встроенного ПО: {3}. Подключен на {4}",
                firstPrinter.ManufacturerName, firstPrinter.ModelName, firstPrinter.SerialNumber, firstPrinter.FirmwareVersion, firstPrinter.PortName);

            // Applied after detection because this flag is a setting, not something the probe
            // discovers.
            firstPrinter.PrinterTextAsImage = defaultPrinter.PrintAsImage;
            return firstPrinter;
        }

        /// <summary>
        /// Метод для определения первого принтера
        /// </summary>
        /// <param name="printerType">Тип принтера</param>
        /// <param name="port">Порт на котором надо определить принтер</param>
        /// <param name="printerName">Имя принтера для автоопределения</param>
        /// <param name="lastPrinter">Последний подключенный принтер</param>
        /// <returns>Базовый класс принтера</returns>
        private IPrinter SearchFirstPrinter(PrinterType printerType, string port, string printerName,
            PrinterType lastPrinter)
        {
            // The remembered printer is used only when neither a name nor a type is configured.
            // For example, an empty Type and Name with LastUsedPrinter Epson and LastUsedPort COM3
            // make this attempt probe only Epson on COM3. Any configured Type overrides the
            // memory.
            if (String.IsNullOrEmpty(printerName) && printerType == PrinterType.Unknown && lastPrinter != PrinterType.Unknown)
            {
                printerType = lastPrinter;
                string lastPort = PrintersSettings.DefaultPrinter.LastUsedPort;
                // An empty LastUsedPort keeps the port passed in, normally Auto.
                if (!String.IsNullOrEmpty(lastPort))
                    port = lastPort;
            }

            // The second configured printer's type is passed as the excluded type, unless it is the
            // type being searched for, so auto mode cannot take that device as the first printer.
            PrinterType secondType = Settings.PrintersSettings.Printers.Count > 1 ? GetPrinterFromString(Settings.PrintersSettings.Printers[1].Type) : PrinterType.Unknown;
            var result = GetPrinter(printerType, port, printerName,
                secondType != printerType ? secondType : PrinterType.Unknown);

            if (result == null)
            {
                // The memory is wiped before the retry so the same stale entry is not tried first
                // on the next start.
                ClearLastPrinter();
                // Only the retry call arrives with an Unknown type and a null port, so this branch
                // ends the recursion after at most one automatic pass.
                if (printerType == PrinterType.Unknown && String.IsNullOrEmpty(port))
                {
                    Logger.Debug("Определение принтеров выполненно.");
                    throw new PrinterException(StatusCode.StatusNotFound);
                }

                Logger.Debug("Принтеры по настройкам не найдены. Автоматическое определение принтеров...");
                // Retries in pure auto mode with no name, no port and no memory; the
                // second-printer exclusion is computed again inside the call.
                return SearchFirstPrinter(PrinterType.Unknown, null, null, PrinterType.Unknown);
            }

            // Stores the detected printer's Name and PortName. GetLastPrinterName later parses
            // that Name as a PrinterType and falls back to Unknown when it does not match.
            SaveLastPrinter(result.Name, result.PortName);
            
            // Windows spooler printers take their command, cut and encoding options from the
            // default entry; other brands are returned just as opened.
            var windowsPrinter = result as WindowsPrinter;
            if (windowsPrinter != null)
            {
                var settings = PrintersSettings.DefaultPrinter;
                windowsPrinter.UseCommands = settings.UseCommands;
                windowsPrinter.CuttAfterPrint = settings.CutAfterPrint;
                // An unknown encoding name is logged and the printer keeps its default encoding.
                if (!String.IsNullOrEmpty(settings.Encoding))
                {
                    try
                    {
                        windowsPrinter.DefaultEncoding = Encoding.GetEncoding(settings.Encoding);
                    }
                    catch (ArgumentException exception)
                    {
                        Logger.Error(string.Format("Неизвестная кодировка принтера: {0}", settings.Encoding), exception);
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Метод для определения второго принтера
        /// </summary>
        /// <returns>Базовый класс принтера</returns>
        public IPrinter SearchSecondPrinter()
        {
            // With no second entry there is no second printer, and null is returned instead of an
            // exception.
            if (Settings.PrintersSettings.Printers.Count < 2)
                return null;

            IPrinter secondPrinter = null;
            PrinterTypeSettings secondPrinterSettings = Settings.PrintersSettings.Printers[1];

            string typeName = secondPrinterSettings.Type;
            string port = secondPrinterSettings.Port;
            string printerName = secondPrinterSettings.Name;
            PrinterType printerType = GetPrinterFromString(typeName);

            if (String.IsNullOrEmpty(port))
                port = "Auto";

            // The second printer is never auto-detected: an empty Type leaves secondPrinter null,
            // which ends in the exception below.
            if (printerType != PrinterType.Unknown)
            {
                Logger.InfoFormat("Определение принтера...{0}", printerType );
                // No excluded type is passed here; only the first search avoids the other
                // printer's type.
                secondPrinter = GetPrinter(printerType, port, printerName);

                if (secondPrinter != null)
                {
                    Logger.InfoFormat(
                        "Принтер 2. Производитель: {0}. Модель: {1}. Серийный номер: {2}. Версия встроенного ПО: {3}. Подключен на {4}",
                        secondPrinter.ManufacturerName, secondPrinter.ModelName, secondPrinter.SerialNumber, secondPrinter.FirmwareVersion, secondPrinter.PortName);
                    secondPrinter.PrinterTextAsImage = secondPrinterSettings.PrintAsImage;
                }
            }

            // Unlike the first printer there is no fallback, so a configured but absent second
            // printer fails the whole search.
            if (secondPrinter == null)
            {
                Logger.Debug("Определение принтеров выполненно.");
                throw new PrinterException(StatusCode.StatusNotFound);
            }
            return secondPrinter;
        }

        /// <summary>
        /// Получение принтера
        /// </summary>
        /// <param name="printerType">Тип определяемого принтера</param>
        /// <param name="port">Порт на котором необходимо определить принтер</param>
        /// <param name="printerName">Имя принтера</param>
        /// <param name="exeptPrinter">Тип исключаемого принтера</param>
        /// <returns>Базовый класс принтера</returns>
        protected IPrinter GetPrinter(PrinterType printerType, string port = null, string printerName = null, PrinterType exeptPrinter = PrinterType.Unknown)
        {
            // Probes brands in a fixed order and returns the first whose Open succeeds; each brand
            // block swallows its own failure and falls through to the next. With Unknown, only
            // WINSPU, Custom, Swecoin, Epson, Citizen, Star and Hwasung are tried, in that order.
            // WindowsPrinter, Seika, Zebra, FujitsuWin32, Fujitsu and Unisystem are tried only
            // when that type is asked for. Returns null when nothing opens.
            try
            {
                // Auto becomes null and colons are stripped; for example COM3: becomes COM3 and
                // LPT1: becomes LPT1.
                if (port != null)
                    port = port.Equals("Auto") ? null : port.Replace(":", "");

                #region Windows printer

                // Tried only for an explicit WindowsPrinter type; this printer is found by
                // printerName, and the port is not passed to it.
                if (printerType == PrinterType.WindowsPrinter && exeptPrinter != PrinterType.WindowsPrinter)
                {
                    try
                    {

                        var windowsPrinter = new WindowsPrinter(printerName);
                        // Open is what proves the device is present, so a constructed but unopened
                        // object is never returned.
                        windowsPrinter.Open();
                        return windowsPrinter;
                    }
                    catch (PrinterException ex)
                    {
                        // A PrinterException is logged with its status code and any other
                        // exception by its message; in both cases the search moves on to the next
                        // brand.
                        Logger.Info("Принтер WindowsPrinter не найден (" + ex.StatusCode + ")");
                    }
                    catch (Exception ex)
                    {
                        Logger.Info("Ошибка при определении принтера WindowsPrinter (" + ex.Message + ")");
                    }
                }

                #endregion

                #region WINSPU


                if (printerType == PrinterType.Unknown || printerType == PrinterType.WINSPU)
                {
                    if (exeptPrinter != PrinterType.WINSPU)// костыль чтобы не определить принтер дважды 
                    {
                        try
                        {

                            // Each brand class receives the already normalised port, so null lets
                            // it search on its own.
                            var winSpu = new Printers.Winspu.Winspu(port);
                            winSpu.Open();
                            return winSpu;
                        }
                        catch (PrinterException ex)
                        {
                            Logger.Info("Принтер Winspu не найден (" + ex.StatusCode + ")");
                        }
                        catch (Exception ex)
                        {
                            Logger.Info("Ошибка при определении принтера Winspu (" + ex.Message + ")");
                        }
                    }
                }

                #endregion

                #region Seika

                if (printerType == PrinterType.Seika && exeptPrinter != PrinterType.Seika)
                {
                    try
                    {
                        var seika = new Printers.Seika.Seika(port);
                        seika.Open();
                        return seika;
                    }
                    catch (PrinterException ex)
                    {
                        Logger.Info("Принтер Seika не найден (" + ex.StatusCode + ")");
                    }
                    catch (Exception ex)
                    {
                        Logger.Info("Ошибка при определении принтера Seika (" + ex.Message + ")");
                    }
                }

                #endregion

                #region Custom


                if (printerType == PrinterType.Unknown || printerType == PrinterType.Custom)
                {
                    if (exeptPrinter != PrinterType.Custom)
                    {
                        try
                        {
                            var custom = new Printers.Custom.Custom(port);
                            custom.Open();
                            return custom;
                        }
                        catch (PrinterException ex)
                        {
                            Logger.Info("Принтер Custom не найден (" + ex.StatusCode + ")");
                        }
                        catch (Exception ex)
                        {
                            Logger.Info("Ошибка при определении принтера Custom (" + ex.Message + ")");
                        }
                    }
                }

                #endregion

                #region Swecoin

                if (printerType == PrinterType.Unknown || printerType == PrinterType.Swecoin)
                {
                    if (exeptPrinter != PrinterType.Swecoin)
                    {
                        try
                        {
                            var swecoin = new Printers.Swecoin.Swecoin(port);
                            swecoin.Open();
                            return swecoin;
                        }
                        catch (PrinterException ex)
                        {
                            Logger.Info("Принтер Swecoin не найден (" + ex.StatusCode + ")");
                        }
                        catch (Exception ex)
                        {
                            Logger.Info("Ошибка при определении принтера Swecoin (" + ex.Message + ")");
                        }
                    }
                }

                #endregion

                #region Epson


                if (printerType == PrinterType.Unknown || printerType == PrinterType.Epson)
                {
                    if (exeptPrinter != PrinterType.Epson)
                    {
                        try
                        {
                            var epson = new Printers.Epson.Epson(port);
                            epson.Open();
                            return epson;
                        }
                        catch (PrinterException ex)
                        {
                            Logger.Info("Принтер Epson не найден (" + ex.StatusCode + ")");
                        }
                        catch (Exception ex)
                        {
                            Logger.Info("Ошибка при определении принтера Epson (" + ex.Message + ")");
                        }
                    }
                }

                #endregion

                #region Citizen


                if (printerType == PrinterType.Unknown || printerType == PrinterType.Citizen)
                {
                    if (exeptPrinter != PrinterType.Citizen)
                    {
                        try
                        {

                            var citizen = new Printers.Citizen.Citizen(port);
                            citizen.Open();
                            return citizen;
                        }
                        catch (PrinterException ex)
                        {
                            Logger.Info("Принтер Citizen не найден (" + ex.StatusCode + ")");
                        }
                        catch (Exception ex)
                        {
                            Logger.Info("Ошибка при определении принтера Citizen (" + ex.Message + ")");
                        }
                    }
                }

                #endregion

                #region Star


                if (printerType == PrinterType.Unknown || printerType == PrinterType.Star)
                {
                    if (exeptPrinter != PrinterType.Star)
                    {
                        try
                        {
                            var star = new Printers.Star.Star(port);
                            star.Open();
                            return star;
                        }
                        catch (PrinterException ex)
                        {
                            Logger.Info("Принтер Star не найден (" + ex.StatusCode + ")");
                        }
                        catch (Exception ex)
                        {
                            Logger.Info("Ошибка при определении принтера Star (" + ex.Message + ")");
                        }
                    }
                }

                #endregion

                #region Zebra
      
                // Zebra is probed only when asked for by type, never in auto mode.
                if (printerType == PrinterType.Zebra && exeptPrinter != PrinterType.Zebra)
                    {
                        try
                        {
                            var zebra = new Printers.Zebra.Zebra(port);
                            zebra.Open();
                            return zebra;
                        }
                        catch (PrinterException ex)
                        {
                            Logger.Info("Принтер Zebra не найден (" + ex.StatusCode + ")");
                        }
                        catch (Exception ex)
                        {
                            Logger.Info("Ошибка при определении принтера Zebra (" + ex.Message + ")");
                        }
                    }

                #endregion

                #region Hwasung


                if (printerType == PrinterType.Unknown || printerType == PrinterType.Hwasung)
                {
                    if (exeptPrinter != PrinterType.Hwasung)
                    {
                        try
                        {
                            var hwasung = new Printers.Hwasung.Hwasung(port);
                            hwasung.Open();
                            return hwasung;
                        }
                        catch (PrinterException ex)
                        {
                            Logger.Info("Принтер Hwasung не найден (" + ex.StatusCode + ")");
                        }
                        catch (Exception ex)
                        {
                            Logger.Info("Ошибка при определении принтера Hwasung (" + ex.Message + ")");
                        }
                    }
                }

                #endregion

                #region FujitsuWin32 


                if (printerType == PrinterType.FujitsuWin32 && exeptPrinter != PrinterType.FujitsuWin32)
                    {
                        try
                        {
                            var fujitsuWin32 = new Printers.Fujitsu.FujitsuWin32(port);
                            fujitsuWin32.Open();
                            return fujitsuWin32;
                        }
                        catch (PrinterException ex)
                        {
                            Logger.Info("Принтер FujitsuWin32 не найден (" + ex.StatusCode + ")");
                        }
                        catch (Exception ex)
                        {
                            Logger.Info("Ошибка при определении принтера FujitsuWin32 (" + ex.Message + ")");
                        }
                    }

                #endregion

                #region Fujitsu

               
                if (printerType == PrinterType.Fujitsu && exeptPrinter != PrinterType.Fujitsu)
                    {
                        try
                        {

                            var fujitsu = new Printers.Fujitsu.Fujitsu(port);
                            fujitsu.Open();
                            return fujitsu;
                        }
                        catch (PrinterException ex)
                        {
                            Logger.Info("Принтер Fujitsu не найден (" + ex.StatusCode + ")");
                        }
                        catch (Exception ex)
                        {
                            Logger.Info("Ошибка при определении принтера Fujitsu (" + ex.Message + ")");
                        }
                    }

                #endregion

                #region Unisystem


                if (printerType == PrinterType.Unisystem && exeptPrinter != PrinterType.Unisystem)
                    {
                        try
                        {
                            var unisystem = new Printers.Unisystem.Unisystem(port);
                            unisystem.Open();
                            return unisystem;
                        }
                        catch (PrinterException ex)
                        {
                            Logger.Info("Принтер Unisystem не найден (" + ex.StatusCode + ")");
                        }
                        catch (Exception ex)
                        {
                            Logger.Info("Ошибка при определении принтера Unisystem (" + ex.Message + ")");
                        }
                    }

                #endregion

            }
            catch (Exception ex)
            {
                // Catches anything that escapes the brand blocks, so GetPrinter reports failure
                // only by returning null.
                Logger.Error("Ошибка при определении принтеров", ex);
            }

            return null;
        }

        /// <summary>
        /// Запись в конфиг файл данных об последнем принтере
        /// </summary>
        /// <param name="name">Имя принтера</param>
        /// <param name="port">Порт</param>
        private void SaveLastPrinter(string name = null, string port = null)
        {
            // Goes through SettingsManager rather than the Settings property because its Save
            // persists the values to the configuration file.
            var sm = DependencyManager.Resolve<SettingsManager>();
            var ssettings = sm.Settings.PrintersSettings;
            // Skips the write when nothing changed, so detecting the same printer again does not
            // rewrite the file.
            if (!String.Equals(ssettings.DefaultPrinter.LastUsedPort, port) ||
                !String.Equals(ssettings.DefaultPrinter.LastUsedPrinter, name))
            {
                // Nulls are stored as empty strings, which GetLastPrinterName and the LastUsedPort
                // check both read as nothing remembered.
                ssettings.DefaultPrinter.LastUsedPort = port ?? String.Empty;
                ssettings.DefaultPrinter.LastUsedPrinter = name ?? String.Empty;

                sm.Save();
            }
        }

        /// <summary>
        /// Запись в конфиг файл данных об отсутствующем последнем принтере
        /// </summary>
        private void ClearLastPrinter()
        {
            // Both parameters default to null, so this stores an empty name and port.
            SaveLastPrinter();
        }

        /// <summary>
        /// Получение последнего принтера
        /// </summary>
        /// <returns>Тип последнего принтера</returns>
    
        private PrinterType GetLastPrinterName()
        {
            try
            {
                string result = PrintersSettings.DefaultPrinter.LastUsedPrinter;
                // An empty value maps to Unknown explicitly; any other name that is not in
                // PrinterType makes Enum.Parse throw, which is caught below.
                return (PrinterType)Enum.Parse(typeof(PrinterType), String.IsNullOrEmpty(result) ? "Unknown" : result);
            }
            catch (Exception)
            {
                // A bad stored name only disables the memory; it does not stop the search.
                return PrinterType.Unknown;
            }
        }

        /// <summary>
        /// Преобразование строки в тип принтера
        /// </summary>
        /// <param name="name">Имя принтера</param>
        /// <returns>Тип принтера</returns>
        private PrinterType GetPrinterFromString(string name)
        {
            PrinterType result = PrinterType.Unknown;

            // Unlike GetLastPrinterName, this does not catch parse errors, so a bad configured
            // type name reaches the caller.
            if (!String.IsNullOrEmpty(name))
                result = (PrinterType)Enum.Parse(typeof(PrinterType), name);
            return result;
        }


        /// <summary>
        /// Поиск принтеров
        /// </summary>
        /// <returns>Коллекция принтеров</returns>
        public IEnumerable<IPrinter> SearchPrinters()
        {
            // This is an iterator: nothing runs until the caller enumerates, and the searches run
            // in order as items are requested.
            Logger.Debug("Автоматическое определение принтеров...");
            IPrinter printer1 = SearchFirstPrinter();
            if (printer1 != null)
            {
                yield return printer1;
            }
            // Runs only if the caller asks for a further item; an exception here ends the
            // enumeration after the first printer has already been yielded.
            IPrinter printer2 = SearchSecondPrinter();
            // SearchEnded is posted only when enumeration is carried past this point and neither
            // search threw.
            if (printer2 != null)
            {
                yield return printer2;
            }

            ((AsyncOperation)AsyncOperationManager.CreateOperation(null)).Post(SearchCompletedCallback, null);
        }
    }
}
