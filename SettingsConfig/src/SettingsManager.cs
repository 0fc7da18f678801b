/*
 * Owns the live Settings and GprsSettings objects and keeps them in step with two XML files in a
 * hidden folder on the system drive. Construction loads each file with XmlSerializer. When that
 * fails, it reads the legacy layout, moves the old file to a .backup copy and saves the converted
 * values or defaults. A settings file with an older Version is re-read as a plain element tree so
 * printer values can be carried forward. Afterwards a FileSystemWatcher reloads Settings shortly
 * after outside writes, while Save mutes it so the process's own writes cause no reload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using log4net;
using Garvifen.Common.BusinessObjects.Printers;
using SettingsConfig.PPPSettings;
using SettingsConfig.Sections;

namespace SettingsConfig
{
    public sealed class SettingsManager : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// This delegate is used only to run ReloadSettings on a thread-pool thread through
        /// BeginInvoke, so the watcher callback returns at once.
        /// </summary>
        private delegate void LoadSettingsAsync(TimeSpan waitTime);

        private static readonly ILog Logger = LogManager.GetLogger(typeof (SettingsManager));

        private FileSystemWatcher fsWatcher;

        /// <summary>
        /// The root of the drive holding the system directory plus a fixed folder. With a system
        /// directory of C:\Windows\system32 this is C:\Dispatcher\Config\ (under Mono, whose system
        /// directory is empty, /Dispatcher/Config/), and the trailing separator lets file names be
        /// appended directly.
        /// </summary>
        public static readonly string SettingsPath = Path.Combine(Path.GetPathRoot(Environment.SystemDirectory + Path.DirectorySeparatorChar),
                                                     "Dispatcher", "Config") + Path.DirectorySeparatorChar;
        private const string SettingsName = "garvifen.config";
        private const string NetworkSettingsName = "gprs.config";
        private Settings settings;

        private GprsSettings gprsSettings;

        /// <summary>
        /// Serializes GPRS migration runs within this instance.
        /// </summary>
        private readonly object migrationLocker = new object();

        internal SettingsManager()
        {
            // In the WPF designer only an in-memory default is provided; no folder, file or
            // watcher is touched.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                Settings = new Settings();
                return;
            }

            Initialize();
        }

        /// <summary>
        /// The finalizer unhooks the watcher when Dispose was not called. Dispose keeps no flag, so
        /// running it again after an explicit call just repeats the unhook and disable.
        /// </summary>
        ~SettingsManager()
        {
            Dispose();
        }

        private void Initialize()
        {
            if (!Directory.Exists(SettingsPath))
            {
                // The new folder gets the hidden and system attributes added to whatever
                // attributes it was created with.
                Directory.CreateDirectory(SettingsPath).Attributes |= FileAttributes.Hidden | FileAttributes.System;
            }

            if (File.Exists(FullSettingsPath))
            {
                try
                {
                    // Load throws for a file that is not in the current Settings layout, including
                    // the legacy layout whose root is Configuration, and that sends control to
                    // MigrateOldSettings.
                    Settings = Load();
                    if(Settings.Version < Settings.CurrentVersion)
                        MigrateVersionSettings(Settings);
                }
                catch (Exception)
                {
                    // Defaults are written only when the legacy conversion also fails; a
                    // successful conversion has already saved its result.
                    if (!MigrateOldSettings())
                    {
                        Logger.Info("Миграция неуспешна.Запись настроек по умолчанию");
                        Settings = new Settings { Version = Settings.CurrentVersion };
                        Save();
                    }
                }
            }
            else
            {
                // Defaults carry the current version, so the next start does not take them for an
                // older file to migrate.
                Settings = new Settings { Version = Settings.CurrentVersion };
                Logger.Info("Запись настроек по умолчанию");
                Save();
            }
            

            // The modem profiles follow the same sequence, except that defaults come from an
            // embedded resource string rather than a new object.
            if (File.Exists(FullNetworkPath))
            {
                try
                {
                    GprsSettings = LoadNetwork();
                }
                catch (Exception)
                {
                    if (!MigrateGprsSettings())
                    {
                        Logger.Info("Миграция gprs неуспешна.Запись настроек по умолчанию");
                        GprsSettings = LoadNetwork(global::SettingsConfig.Properties.Resources.DefaultGprs);
                        Logger.Info("Запись настроек gprs по умолчанию");
                        SaveGprsSettings();
                    }
                }
            }
            else
            {
                GprsSettings = LoadNetwork(global::SettingsConfig.Properties.Resources.DefaultGprs);
                Logger.Info("Запись настроек gprs по умолчанию");
                SaveGprsSettings();
            }

            // The watcher starts last, so the saves above cannot trigger a reload; until then
            // ToggleRaisingEvents sees a null watcher and does nothing.
            SetupFileWatcher();
        }

        private string FullSettingsPath
        {
            get { return SettingsPath + SettingsName; }
        }

        private string FullNetworkPath
        {
            get { return SettingsPath + NetworkSettingsName; }
        }

        public Settings Settings
        {
            get { return settings; }
            set
            {
                if (settings != value)
                {
                    settings = value;
                    NotifyPropertyChanged("Settings");
                }
            }
        }

        /// <summary>
        /// Both lists return every defined Position value, giving views the choices for each
        /// monitor. The sequence is rebuilt on each read.
        /// </summary>
        public IEnumerable<Position> MainMonitorPosition
        {
            get { return Enum.GetValues(typeof (Position)).Cast<Position>(); }
        }

        public IEnumerable<Position> SecondMonitorPosition
        {
            get { return Enum.GetValues(typeof (Position)).Cast<Position>(); }
        }

        public GprsSettings GprsSettings
        {
            get { return gprsSettings; }
            set
            {
                if (gprsSettings != value)
                {
                    gprsSettings = value;
                    NotifyPropertyChanged("GprsSettings");
                }
            }
        }

        private static string GetValue(IEnumerable<SettingsMigrateDataItem> list, string name, string section)
        {
            // When duplicates exist, the first item matching both name and section wins. Null
            // means no match, while an empty string means the element existed but was empty;
            // callers skip both through IsNullOrEmpty.
            var value = list.FirstOrDefault(o => o.Name == name && o.Section == section);

            return value == null ? null : value.Value;
        }

        /// <summary>
        /// Missing attributes become empty strings, so every GPRS profile field ends up non-null.
        /// </summary>
        private static string GetAttributeValue(XAttribute attribute)
        {
            return attribute == null ? String.Empty : attribute.Value;
        }

        /// <summary>
        /// Runs when the file deserialized but carries an older Version. The raw text is re-read as
        /// a tree so values stored under old element names can be found even though XmlSerializer
        /// ignored them. Only printer values are carried into the already loaded object, which
        /// BackupSetting then saves with the current version.
        /// </summary>
        private void MigrateVersionSettings(Settings newSetting)
        {
            Logger.InfoFormat("Миграция версии настроек запущена: {0}ver. => {1}ver.", Settings.CurrentVersion, newSetting.Version);

            try
            {
                var document = XElement.Parse(LoadXml());

                // A root other than Settings returns here, and the finally block still runs
                // BackupSetting with the unchanged object.
                if (document.Name != XName.Get("Settings"))
                {
                    Logger.Info("Текущие настройки имеют некорректный формат. Миграция прекращена");
                    return;
                }

                Logger.Info("Перенос настроек начат");


                var values = GetElements(document);

                GetPrinterSettings(newSetting, values);
                
                Logger.Info("Перенос настроек закончен. Миграция выполнена успешно");
            }
            catch (Exception e)
            {
                Logger.Info("Миграция неудачна", e);
                // Nulling the argument makes the finally block move the file aside without saving
                // anything in its place.
                newSetting = null;
            }
            finally
            {
                BackupSetting(newSetting);
            }
        }

        /// <summary>
        /// Flattens the whole tree depth-first. Each child of an element becomes an item whose
        /// section is that element's local name, and then the child's own children are added. For
        /// &lt;Settings&gt;&lt;PrinterSettings&gt;&lt;Port&gt;COM1&lt;/Port&gt;&lt;/PrinterSettings&gt;&lt;/Settings&gt;
        /// this yields name PrinterSettings in section Settings and name Port in section
        /// PrinterSettings, both with value COM1. A non-leaf item's value is the joined text of all
        /// its descendants.
        /// </summary>
        private List<SettingsMigrateDataItem> GetElements(XElement element)
        {
            var retValue = new List<SettingsMigrateDataItem>();

            // A leaf returns an empty list, which ends the recursion.
            if (element.HasElements)
            {

                var values =
                    element.Elements()
                           .Select(o => new SettingsMigrateDataItem(o, element.Name.LocalName))
                           .ToList();

                retValue.AddRange(values);

                foreach (var elements in element.Elements())
                {
                    retValue.AddRange(GetElements(elements));
                }
            }

            return retValue;
        }

        /// <summary>
        /// This is the shared end step of both settings migrations. The old file goes to a .backup
        /// copy, and a non-null result becomes the current Settings, is stamped with CurrentVersion
        /// and is saved to a fresh file.
        /// </summary>
        private void BackupSetting(Settings newSetting)
        {
            if (File.Exists(FullSettingsPath))
            {
                Logger.Info("Перемещение старого файла настроек");
                
                // An existing backup is never overwritten; in that case the old file stays in
                // place and Save below writes over it.
                if(!File.Exists(FullSettingsPath + ".backup"))
                    File.Move(FullSettingsPath, FullSettingsPath + ".backup");
                

                if (newSetting != null)
                {
                    Logger.Info("Сохранение считанных параметров");
                    // Assigning through the property raises PropertyChanged when the object
                    // differs from the current one.
                    Settings = newSetting;

                    Settings.Version = Settings.CurrentVersion;

                    Save();

                    Logger.Info("Сохранение считанных параметров успешно завершено");
                }
            }
        }

        /// <summary>
        /// Each setter below runs only when the legacy value exists and parses, so anything else
        /// leaves the default from new Settings().
        /// </summary>
        private static void GetOtherSettings(Settings newSetting, List<SettingsMigrateDataItem> values)
        {

            var other_key_maxNotSendPaymentsCount = GetValue(values, "MaxNotSendPaymentsCount", "GlobalSettings");
            int other_value_maxNotSendPaymentsCount;

            if (!String.IsNullOrEmpty(other_key_maxNotSendPaymentsCount) && int.TryParse(other_key_maxNotSendPaymentsCount, out other_value_maxNotSendPaymentsCount))
            {
                newSetting.NotSendPaymentsLimit = other_value_maxNotSendPaymentsCount;
            }

            var other_key_autorunner = GetValue(values, "Autorunner", "Autorun");

            if (!String.IsNullOrEmpty(other_key_autorunner))
            {
                // This is a pipe-separated list with empty entries dropped, so "a.exe||b.exe|"
                // gives two items.
                newSetting.AutorunItems = other_key_autorunner.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        /// <summary>
        /// Reads four BillValidatorSettings entries. Booleans need text that bool.TryParse accepts,
        /// such as True or false in any letter case.
        /// </summary>
        private static void GetValidatorSettings(Settings newSetting, List<SettingsMigrateDataItem> values)
        {
           var validator_key_1UAH = GetValue(values, "AllowReceive1UAHNominal", "BillValidatorSettings");
            bool validator_val_1UAH;

            if (!String.IsNullOrEmpty(validator_key_1UAH) && bool.TryParse(validator_key_1UAH, out validator_val_1UAH))
            {
                newSetting.ValidatorSettings.Allow1UAH = validator_val_1UAH;
            }

            var validator_key_selected = GetValue(values, "SelectedValidator", "BillValidatorSettings");

            if(!String.IsNullOrEmpty(validator_key_selected))
            {
                newSetting.ValidatorSettings.SelectedValidator = validator_key_selected;
            }

            var validator_key_capacity = GetValue(values, "CassetteCapacity", "BillValidatorSettings");
            int validator_value_capacity;

            if(!String.IsNullOrEmpty(validator_key_capacity) && int.TryParse(validator_key_capacity, out validator_value_capacity))
            {
                newSetting.ValidatorSettings.CasetteCapacity = validator_value_capacity;
            }

            var validator_key_workwithoutvalidator = GetValue(values, "AllowWorkWithOutValidator", "BillValidatorSettings");
            bool validator_value_workwithoutvalidator;

            if (!String.IsNullOrEmpty(validator_key_workwithoutvalidator) && bool.TryParse(validator_key_workwithoutvalidator, out validator_value_workwithoutvalidator))
            {
                newSetting.ValidatorSettings.AllowWorkWithOutValidator = validator_value_workwithoutvalidator;
            }
        }

        /// <summary>
        /// Shared by both migrations. Flags are read from the PrinterSettings section. Then the
        /// default printer is filled from its own section, and so is the second printer when the
        /// list holds at least two entries. Each starts from the existing object, or from a fresh
        /// one when that slot is null.
        /// </summary>
        private static void GetPrinterSettings(Settings newSetting, List<SettingsMigrateDataItem> values)
        {

            var printer_key_workwithoutprinter = GetValue(values, "WorkWithoutPrinter", "PrinterSettings");
            bool printer_value_workwithoutprinter;

            if (!String.IsNullOrEmpty(printer_key_workwithoutprinter) &&
                bool.TryParse(printer_key_workwithoutprinter, out printer_value_workwithoutprinter))
            {
                newSetting.PrintersSettings.WorkWithoutPrinter = printer_value_workwithoutprinter;
            }

            var printer_key_usePrinterManager = GetValue(values, "UsePrinterManager", "PrinterSettings");
            bool printer_value_usePrinterManager;

            if (!String.IsNullOrEmpty(printer_key_usePrinterManager) &&
                bool.TryParse(printer_key_usePrinterManager, out printer_value_usePrinterManager))
            {
                newSetting.PrintersSettings.UsePrinterManager = printer_value_usePrinterManager;
            }


            newSetting.PrintersSettings.DefaultPrinter = ParsePrinterSettings(newSetting.PrintersSettings.DefaultPrinter ?? new PrinterTypeSettings(), values,
                                                                              "PrinterSettings");

            // Index 1 is written only when it already exists, so a configuration with a single
            // printer gets no second entry.
            if (newSetting.PrintersSettings.Printers.Count > 1)
                newSetting.PrintersSettings[1] = ParsePrinterSettings(newSetting.PrintersSettings[1] ?? new PrinterTypeSettings(), values,
                                                "SecondPrinterSettings");
        }

        /// <summary>
        /// Overlays the legacy values of one section onto the given printer object and returns it.
        /// Several keys have two spellings, and ?? falls back to the second only when the first is
        /// absent. So PrinterType="" with Type="X" leaves Type unchanged, because the empty first
        /// value wins and is then skipped.
        /// </summary>
        private static PrinterTypeSettings ParsePrinterSettings(PrinterTypeSettings printer, List<SettingsMigrateDataItem> values, String section)
        {
            var printer_key_type = GetValue(values, "PrinterType", section) ?? GetValue(values, "Type", section);

            var printer_key_port = GetValue(values, "PrinterPort", section) ?? GetValue(values, "Port", section);

            var printer_key_name = GetValue(values, "PrinterName", section) ?? GetValue(values, "Name", section);

            var printer_key_cut = GetValue(values, "CuttAfterPrint", section) ?? GetValue(values, "CutAfterPrint", section);

            var printer_key_usecmt = GetValue(values, "UseCommands", section);

            var printer_key_encoding = GetValue(values, "Encoding", section);

            var printer_key_printImage = GetValue(values, "PrintAsImage", section);


            var printer_key_lastprinter = GetValue(values, "LastPrinterName", section);

            var printer_key_lastprinterport = GetValue(values, "LastPrinterPort", section);

            if (!String.IsNullOrEmpty(printer_key_type))
            {
                printer.Type = printer_key_type;
            }

            if (!String.IsNullOrEmpty(printer_key_port))
            {
                printer.Port = printer_key_port;
            }

            if (!String.IsNullOrEmpty(printer_key_name))
            {
                printer.Name = printer_key_name;
            }

            bool printer_value_usecmt;

            if (!String.IsNullOrEmpty(printer_key_usecmt) &&
                bool.TryParse(printer_key_usecmt, out printer_value_usecmt))
            {
                printer.UseCommands = printer_value_usecmt;
            }

            bool printer_value_cut;

            if (!String.IsNullOrEmpty(printer_key_cut) &&
                bool.TryParse(printer_key_cut, out printer_value_cut))
            {
                printer.CutAfterPrint = printer_value_cut;
            }

            if (!String.IsNullOrEmpty(printer_key_encoding))
            {
                printer.Encoding = printer_key_encoding;
            }

            bool printer_value_printImage;

            if (!String.IsNullOrEmpty(printer_key_printImage) &&
                bool.TryParse(printer_key_printImage, out printer_value_printImage))
            {
                printer.PrintAsImage = printer_value_printImage;
            }


            if (!String.IsNullOrEmpty(printer_key_lastprinter))
            {
                printer.LastUsedPrinter = printer_key_lastprinter;
            }

            if (!String.IsNullOrEmpty(printer_key_lastprinterport))
            {
                printer.LastUsedPort = printer_key_lastprinterport;
            }

            return printer;
        }

        /// <summary>
        /// Two switches come from GlobalSettings and the skin from UISettings; each is applied only
        /// when present and valid.
        /// </summary>
        private static void GetUISettings(Settings newSetting, List<SettingsMigrateDataItem> values)
        {

            var gui_key_useAdvertisement = GetValue(values, "EnableAdvertisementPlayer", "GlobalSettings");
            bool gui_value_useAdvertisement;

            if (!String.IsNullOrEmpty(gui_key_useAdvertisement) &&
                bool.TryParse(gui_key_useAdvertisement, out gui_value_useAdvertisement))
            {
                newSetting.UISettings.AdvertisementPlayerEnabled = gui_value_useAdvertisement;
            }


            var gui_key_showMousePointer = GetValue(values, "ShowMousePointer", "GlobalSettings");
            bool gui_value_showMousePointer;

            if (!String.IsNullOrEmpty(gui_key_showMousePointer) && bool.TryParse(gui_key_showMousePointer, out gui_value_showMousePointer))
            {
                newSetting.UISettings.ShowMousePointer = gui_value_showMousePointer;
            }

            var gui_key_skin = GetValue(values, "Skin", "UISettings");

            if (!String.IsNullOrEmpty(gui_key_skin))
            {
                newSetting.UISettings.Skin = gui_key_skin;
            }
        }

        /// <summary>
        /// Service addresses are copied as raw text, while counts and timeouts must parse as
        /// integers.
        /// </summary>
        private static void GetNetworkSettings(Settings newSetting, List<SettingsMigrateDataItem> values)
        {
            var network_key_terminalServiceURL = GetValue(values, "TerminalServiceURL", "GlobalSettings");

            if (!String.IsNullOrEmpty(network_key_terminalServiceURL))
            {
                newSetting.NetworkSettings.TerminalServiceURL = network_key_terminalServiceURL;
            }

            var network_key_eventsServiceURL = GetValue(values, "EventsServiceURL", "GlobalSettings");
            if (!String.IsNullOrEmpty(network_key_eventsServiceURL))
            {
                newSetting.NetworkSettings.EventsServiceURL = network_key_eventsServiceURL;
            }

            var network_key_paymentsServiceURL = GetValue(values, "PaymentsServiceURL", "GlobalSettings");
            if (!String.IsNullOrEmpty(network_key_paymentsServiceURL))
            {
                newSetting.NetworkSettings.PaymentsServiceURL = network_key_paymentsServiceURL;
            }

            var network_key_updatesServiceURL = GetValue(values, "UpdatesServiceURL", "GlobalSettings");
            if (!String.IsNullOrEmpty(network_key_updatesServiceURL))
            {
                newSetting.NetworkSettings.UpdatesServiceURL = network_key_updatesServiceURL;
            }

            var network_key_bncServiceURL = GetValue(values, "BNCServiceURL", "GlobalSettings");
            if (!String.IsNullOrEmpty(network_key_bncServiceURL))
            {
                newSetting.NetworkSettings.BNCServiceURL = network_key_bncServiceURL;
            }


            var network_key_connectionAbortiveAttemptsCount = GetValue(values, "ConnectionAbortiveAttemptsCount", "GlobalSettings");
            int network_value_connectionAbortiveAttemptsCount;
            if (!String.IsNullOrEmpty(network_key_connectionAbortiveAttemptsCount) && int.TryParse(network_key_connectionAbortiveAttemptsCount, out network_value_connectionAbortiveAttemptsCount))
            {
                newSetting.NetworkSettings.RetryCount = network_value_connectionAbortiveAttemptsCount;
            }

            var network_key_connectionBrokenTimeout = GetValue(values, "ConnectionBrokenTimeout", "GlobalSettings");
            int network_value_connectionBrokenTimeout;
            if (!String.IsNullOrEmpty(network_key_connectionBrokenTimeout) && int.TryParse(network_key_connectionBrokenTimeout, out network_value_connectionBrokenTimeout))
            {
                // The legacy value is in minutes: "3" becomes a three-minute TimeSpan.
                newSetting.NetworkSettings.ConnectionTimeout = TimeSpan.FromMinutes(network_value_connectionBrokenTimeout);
            }

            // UseGPRSModem takes priority. UseLan is consulted only when UseGPRSModem is absent or
            // empty, and it is inverted, so UseLan=true gives UseModem=false. An unparsable
            // UseGPRSModem leaves UseModem unchanged without looking at UseLan.
            var network_key_useGPRSModem = GetValue(values, "UseGPRSModem", "NetworkSettings");
            if (!String.IsNullOrEmpty(network_key_useGPRSModem))
            {
                bool useGPRSModem;
                if (bool.TryParse(network_key_useGPRSModem, out useGPRSModem))
                {
                    newSetting.NetworkSettings.UseModem = useGPRSModem;
                }
            }
            else
            {
                var network_key_useLan = GetValue(values, "UseLan", "NetworkSettings");
                if (!String.IsNullOrEmpty(network_key_useLan))
                {
                    bool useLan;
                    if (bool.TryParse(network_key_useLan, out useLan))
                    {
                        newSetting.NetworkSettings.UseModem = !useLan;
                    }
                }
            }


            var network_key_gprsModemBrand = GetValue(values, "GPRSModemBrand", "NetworkSettings");
            if (!String.IsNullOrEmpty(network_key_gprsModemBrand))
            {
                newSetting.NetworkSettings.ModemSettings.Brand = network_key_gprsModemBrand;
            }
        }

        /// <summary>
        /// Converts the legacy flat layout into a fresh Settings object; its root is Configuration
        /// and each child names a section and carries a name attribute. Returning from inside try
        /// still runs finally, so BackupSetting always tries to move the old file aside and then
        /// saves the result on success or nothing on failure. Returns true only when every section
        /// was transferred without an exception.
        /// </summary>
        private bool MigrateOldSettings()
        {
            Settings newSetting = null;

            Logger.Info("Миграция настроек запущена");

            try
            {
                var document = XElement.Load(FullSettingsPath);

                if (document.Name != XName.Get("Configuration"))
                {
                    Logger.Info("Текущие настройки имеют некорректный формат. Миграция прекращена");
                    return false;
                }

                var values = document.Elements().Select(o => new SettingsMigrateDataItem(o)).ToList();

                // An empty legacy file counts as failure. newSetting is still null, so the finally
                // block saves nothing and Initialize writes defaults.
                if (values.Count == 0)
                    return false;

                // Logs every item read, one per line, through SettingsMigrateDataItem.ToString,
                // for example "Skin (UISettings) => x".
                Logger.Info("Настройки загружены. Загруженные параметры:\r\n" + values.Aggregate(string.Empty, (s, item) => s + item + "\r\n"));

                newSetting = new Settings();

                Logger.Info("Перенос настроек начат");


                GetNetworkSettings(newSetting, values);

                GetUISettings(newSetting, values);

                GetPrinterSettings(newSetting, values);

                GetValidatorSettings(newSetting, values);

                GetOtherSettings(newSetting, values);

                Logger.Info("Перенос настроек закончен. Миграция выполнена успешно");

                return true;
            }
            catch (Exception e)
            {
                Logger.Info("Миграция неудачна", e);
                newSetting = null;
                return false;
            }
            finally
            {
                BackupSetting(newSetting);
            }
        }

        /// <summary>
        /// Converts the legacy modem file, whose root is GPRS and whose Configuration children each
        /// hold one profile in attributes. The lock keeps two runs in this instance from moving the
        /// file and saving at the same time.
        /// </summary>
        private bool MigrateGprsSettings()
        {
            lock (migrationLocker)
            {

                // Rows of MCC, MNC and a balance command string. A profile whose MCC and MNC match
                // a row exactly as text gets that row's third entry as BalanceCommands.
                var gprsInitPosition = new[]
                    {
                        new[] {"255", "01", "*101#|*777*1#"}, new[] {"255", "02", "*111#|*112#"},
                        new[] {"255", "03", "*111#|*112#"}, new[] {"255", "06", "*111#|*121#"},
                        new[] {"255", "07", "*100#|*121#"},
                    };

                var result = new GprsSettings();

                Logger.Info("Миграция gprs настроек запущена");

                try
                {
                    var networkDocument = XElement.Load(FullNetworkPath);

                    if (networkDocument.Name != XName.Get("GPRS"))
                    {
                        Logger.Info(
                            "Текущие gprs настройки имеют некорректный формат. Миграция прекращена");
                        return false;
                    }

                    result.Settings =
                        networkDocument.Elements(XName.Get("Configuration"))
                                       .Select(
                                           o =>
                                           new GprsSetting
                                           {
                                               Name = GetAttributeValue(o.Attribute(XName.Get("brand"))),
                                               MCC = GetAttributeValue(o.Attribute(XName.Get("mcc"))),
                                               MNC = GetAttributeValue(o.Attribute(XName.Get("mnc"))),
                                               InitializeCommand = GetAttributeValue(o.Attribute(XName.Get("initstring"))),
                                               Number = GetAttributeValue(o.Attribute(XName.Get("phonenumber"))),
                                               Login = GetAttributeValue(o.Attribute(XName.Get("login"))),
                                               Password =
                                                   GetAttributeValue(o.Attribute(XName.Get("password"))),
                                           }).ToArray();

                    foreach (var gprsSetting in result.Settings)
                    {
                        var pos =
                            gprsInitPosition.FirstOrDefault(
                                o => gprsSetting.MCC == o[0] && gprsSetting.MNC == o[1]);

                        // Profiles with no matching row keep whatever BalanceCommands a new
                        // GprsSetting has.
                        if (pos != null)
                        {
                            gprsSetting.BalanceCommands = pos[2];
                        }
                    }

                    Logger.Info("Перенос GPRS настроек закончен. Миграция выполнена успешно");

                    return true;
                }
                catch (Exception e)
                {
                    Logger.Info("Миграция GPRS неудачна", e);
                    result =
                        null;
                    return false;
                }
                finally
                {

                    // As in BackupSetting, the old file goes to .backup unless a backup already
                    // exists, and a non-null result replaces GprsSettings and is saved.
                    if (File.Exists(FullNetworkPath))
                    {
                        Logger.Info("Перемещение старого файла GPRS настроек");
                        if (!File.Exists(FullNetworkPath + ".backup"))
                            File.Move(FullNetworkPath, FullNetworkPath + ".backup");


                        if (result != null)
                        {
                            Logger.Info("Сохранение считанных GPRS параметров");
                            GprsSettings = result;
                            SaveGprsSettings();
                            Logger.Info("Сохранение считанных GPRS параметров успешно завершено");
                        }
                    }



                }
            }

        }

        /// <summary>
        /// Watches only LastWrite on the main settings file name, so the modem file is not
        /// reloaded.
        /// </summary>
        private void SetupFileWatcher()
        {
            fsWatcher = new FileSystemWatcher
                {
                    Path = SettingsPath,
                    NotifyFilter = NotifyFilters.LastWrite,
                    Filter = SettingsName
                };

            fsWatcher.Changed += SettingsFileChanged;

            ToggleRaisingEvents(true);
        }

        /// <summary>
        /// Runs on a pool thread. The sleep lets the writing process finish before the file is
        /// read. No version migration runs here, and a failed read keeps the current Settings and
        /// is only logged.
        /// </summary>
        private void ReloadSettings(TimeSpan timeout)
        {
            Thread.Sleep((int) timeout.TotalMilliseconds);

            try
            {
                Logger.Info("Настройки были изменены извне. Загрузка настроек..");
                var settings = Load();
                Logger.Info("Настройки загружены");
                if (settings != null)
                {
                    // PropertyChanged is raised on this pool thread, not the UI thread.
                    Settings = settings;
                    Logger.Info("Настройки применены");
                }
            }
            catch (Exception e)
            {
                Logger.Info("Загрузка файла настроек неудачна", e);
            }
        }

        /// <summary>
        /// Events are muted first so that the burst of Changed notifications a single save can
        /// cause leads to only one reload. SettingsLoaderCallback unmutes them when ReloadSettings
        /// finishes.
        /// </summary>
        private void SettingsFileChanged(object sender, FileSystemEventArgs e)
        {
            ToggleRaisingEvents(false);
            var loader = new LoadSettingsAsync(ReloadSettings);
            loader.BeginInvoke(TimeSpan.FromSeconds(1), SettingsLoaderCallback, null);
        }

        private void SettingsLoaderCallback(IAsyncResult ar)
        {
            ToggleRaisingEvents(true);
        }

        private void ToggleRaisingEvents(bool state)
        {
            if (fsWatcher != null)
                fsWatcher.EnableRaisingEvents = state;
        }

        /// <summary>
        /// Deserializes the main file; elements unknown to Settings are ignored and missing ones
        /// keep the field defaults. It throws on unreadable or differently rooted XML, which
        /// Initialize treats as a cue to try the legacy layout.
        /// </summary>
        public Settings Load()
        {
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(Settings));
            using (var reader = new StringReader(LoadXml()))
            {
                return serializer.Deserialize(reader) as Settings;
            }
        }

        private string LoadXml()
        {
            // FileShare.ReadWrite allows reading while another process still has the file open for
            // writing. Trimming removes leading whitespace that would otherwise put text before
            // the XML declaration.
            using (var fsStream = new FileStream(FullSettingsPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var reader = new StreamReader(fsStream))
                {
                    return reader.ReadToEnd().Trim();
                }
            }
        }

        public GprsSettings LoadNetwork()
        {
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(GprsSettings));

            using (var fsStream = new FileStream(FullNetworkPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var reader = new StreamReader(fsStream))
                {
                    var value = reader.ReadToEnd();

                    using (var xmlReader = new StringReader(value.Trim()))
                    {
                        return serializer.Deserialize(xmlReader) as GprsSettings;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the same deserialization from a string; it is used for the embedded default
        /// profiles.
        /// </summary>
        public GprsSettings LoadNetwork(string data)
        {
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(GprsSettings));

            using (var xmlReader = new StringReader(data.Trim()))
            {
                return serializer.Deserialize(xmlReader) as GprsSettings;
            }
        }

        /// <summary>
        /// Overwrites the main file with the current Settings. The watcher is muted for the write
        /// so this process does not reload its own save. Errors are logged and rethrown, and the
        /// finally block unmutes the watcher either way.
        /// </summary>
        public void Save()
        {
            ToggleRaisingEvents(false);

            try
            {
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(Settings));
                using (var writer = new StreamWriter(FullSettingsPath, false, Encoding.UTF8))
                {
                    serializer.Serialize(writer, Settings);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
                throw;
            }
            finally
            {
                ToggleRaisingEvents(true);
            }
        }

        /// <summary>
        /// There is no watcher muting here because the watcher covers only the main settings file.
        /// Exceptions propagate to the caller.
        /// </summary>
        private void SaveGprsSettings()
        {
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(GprsSettings));
            using (var writer = new StreamWriter(FullNetworkPath, false, Encoding.UTF8))
            {
                serializer.Serialize(writer, GprsSettings);
            }
        }

        /// <summary>
        /// Detaches the change handler and turns event raising off. It does nothing when no watcher
        /// was created, as in design mode.
        /// </summary>
        public void Dispose()
        {
            if (fsWatcher != null)
            {
                fsWatcher.Changed -= SettingsFileChanged;
                ToggleRaisingEvents(false);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String name)
        {
            // Copying to a local first means that a handler removed on another thread cannot make
            // the call hit null after the check.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(name));
        }
    }
}
