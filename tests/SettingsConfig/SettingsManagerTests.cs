using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml.Serialization;
using Garvifen.Common.BusinessObjects.Printers;
using SettingsConfig;
using SettingsConfig.Sections;
using Xunit;

namespace Tests.SettingsConfig
{
    /// <summary>
    /// The kiosk's settings files under &lt;system drive&gt;/Dispatcher/Config. Files that were there
    /// before a test are put aside and brought back after it.
    /// </summary>
    [Collection("Kiosk settings files")]
    public class SettingsManagerTests : IDisposable
    {
        private static readonly string[] Names = { "garvifen.config", "garvifen.config.backup", "gprs.config", "gprs.config.backup" };
        private readonly string aside = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private static readonly string Folder = Path.GetDirectoryName(SettingsManager.SettingsPath);
        private static readonly string[] Folders = { Folder, Path.GetDirectoryName(Folder) };
        private readonly string[] madeFolders = Folders.Where(f => !Directory.Exists(f)).ToArray();
        private SettingsManager manager;

        public SettingsManagerTests()
        {
            Directory.CreateDirectory(aside);
            foreach (var name in Names.Where(n => File.Exists(PathOf(n))))
                File.Move(PathOf(name), Path.Combine(aside, name));
        }

        public void Dispose()
        {
            if (manager != null)
                manager.Dispose();
            foreach (var name in Names)
            {
                File.Delete(PathOf(name));
                if (File.Exists(Path.Combine(aside, name)))
                    File.Move(Path.Combine(aside, name), PathOf(name));
            }
            Directory.Delete(aside, true);
            foreach (var folder in madeFolders.Where(f => !Directory.EnumerateFileSystemEntries(f).Any()))
                Directory.Delete(folder);
        }

        internal static string PathOf(string name)
        {
            return SettingsManager.SettingsPath + name;
        }

        /// <summary>
        /// Does what the internal constructor does outside the WPF designer. The constructor itself
        /// asks WPF whether it runs in the designer, and WPF does not load under Mono.
        /// </summary>
        internal static SettingsManager Start()
        {
            var result = (SettingsManager)FormatterServices.GetUninitializedObject(typeof(SettingsManager));
            typeof(SettingsManager).GetField("migrationLocker", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(result, new object());
            typeof(SettingsManager).GetMethod("Initialize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(result, null);
            return result;
        }

        private SettingsManager Restart()
        {
            if (manager != null)
                manager.Dispose();
            return manager = Start();
        }

        [Fact]
        public void FirstStartWritesDefaults()
        {
            Restart();

            Settings written;
            using (var reader = new StreamReader(PathOf("garvifen.config")))
                written = (Settings)new XmlSerializer(typeof(Settings)).Deserialize(reader);
            Assert.Equal(Settings.CurrentVersion, written.Version);
            Assert.Equal(new Uri("http://127.0.0.1:8080/PaymentsService"), new Uri(written.NetworkSettings.PaymentsServiceURL));
            Assert.Equal(new[] { "EloDkMon.exe", "EloPCap_Driver.exe" }, written.AutorunItems);

            Restart();
            Assert.False(File.Exists(PathOf("garvifen.config.backup")));
        }

        [Fact]
        public void SavedValuesAreReadBackByTheNextStart()
        {
            var settings = Restart().Settings;
            settings.NotSendPaymentsLimit = 9;
            settings.NetworkSettings.ConnectionTimeout = TimeSpan.FromMinutes(7);
            settings.NetworkSettings.ModemSettings.Brand = "255-03";
            settings.PrintersSettings.DefaultPrinter.Type = "Epson";
            settings.PrintersSettings.Printers.Add(new PrinterTypeSettings { Type = "Custom", Port = "COM4" });
            settings.UISettings.SecondMonitorPosition = Position.Top;
            manager.Save();

            settings = Restart().Settings;
            Assert.Equal(9, settings.NotSendPaymentsLimit);
            Assert.Equal(TimeSpan.FromMinutes(7), settings.NetworkSettings.ConnectionTimeout);
            Assert.Equal("255-03", settings.NetworkSettings.ModemSettings.Brand);
            Assert.Equal(new[] { "Epson", "Custom" }, settings.PrintersSettings.Printers.Select(p => p.Type));
            Assert.Equal("COM4", settings.PrintersSettings[1].Port);
            Assert.Equal(Position.Top, settings.UISettings.SecondMonitorPosition);
            Assert.False(File.Exists(PathOf("garvifen.config.backup")));
        }

        [Fact]
        public void LegacyFlatFileIsMigratedAndBackedUp()
        {
            const string legacy = "<Configuration>" +
                "<GlobalSettings name=\"PaymentsServiceURL\">http://127.0.0.1:9000/Payments</GlobalSettings>" +
                "<GlobalSettings name=\"MaxNotSendPaymentsCount\">12</GlobalSettings>" +
                "<GlobalSettings name=\"ConnectionBrokenTimeout\">3</GlobalSettings>" +
                "<UISettings name=\"Skin\">Dorreto</UISettings>" +
                "<PrinterSettings name=\"PrinterType\">Custom</PrinterSettings>" +
                "<PrinterSettings name=\"PrinterPort\">COM2</PrinterSettings>" +
                "<BillValidatorSettings name=\"CassetteCapacity\">1500</BillValidatorSettings>" +
                "<NetworkSettings name=\"UseLan\">false</NetworkSettings>" +
                "<Autorun name=\"Autorunner\">a.exe||b.exe|</Autorun>" +
                "</Configuration>";
            Directory.CreateDirectory(Folder);
            File.WriteAllText(PathOf("garvifen.config"), legacy);

            Restart();
            var settings = Restart().Settings;

            Assert.Equal(legacy, File.ReadAllText(PathOf("garvifen.config.backup")));
            Assert.Equal(Settings.CurrentVersion, settings.Version);
            Assert.Equal("http://127.0.0.1:9000/Payments", settings.NetworkSettings.PaymentsServiceURL);
            Assert.Equal(12, settings.NotSendPaymentsLimit);
            Assert.Equal(TimeSpan.FromMinutes(3), settings.NetworkSettings.ConnectionTimeout);
            Assert.Equal("Dorreto", settings.UISettings.Skin);
            Assert.Equal("COM2", settings.PrintersSettings.DefaultPrinter.Port);
            Assert.Equal(PrinterType.Custom, settings.PrintersSettings.DefaultPrinter.PrinterType);
            Assert.Equal(1500, settings.ValidatorSettings.CasetteCapacity);
            Assert.True(settings.NetworkSettings.UseModem);
            Assert.Equal(new[] { "a.exe", "b.exe" }, settings.AutorunItems);
        }

        [Fact]
        public void OlderVersionCarriesPrinterValuesForward()
        {
            const string older = "<Settings><Version>4</Version><NotSendPaymentsLimit>8</NotSendPaymentsLimit>" +
                "<PrinterSettings><WorkWithoutPrinter>true</WorkWithoutPrinter><Type>Epson</Type><Port>COM3</Port></PrinterSettings>" +
                "</Settings>";
            Directory.CreateDirectory(Folder);
            File.WriteAllText(PathOf("garvifen.config"), older);

            var settings = Restart().Settings;

            Assert.Equal(older, File.ReadAllText(PathOf("garvifen.config.backup")));
            Assert.Equal(Settings.CurrentVersion, settings.Version);
            Assert.Equal(8, settings.NotSendPaymentsLimit);
            Assert.True(settings.PrintersSettings.WorkWithoutPrinter);
            Assert.Equal("Epson", settings.PrintersSettings.DefaultPrinter.Type);
            Assert.Equal("COM3", settings.PrintersSettings.DefaultPrinter.Port);
            Assert.Equal(Settings.CurrentVersion, Restart().Settings.Version);
        }

        [Fact]
        public void ModemProfilesComeFromDefaultsLegacyFileAndGprsConfig()
        {
            var profiles = Restart().GprsSettings.Settings;
            Assert.Equal(5, profiles.Length);
            Assert.Equal("*111#|*112#", profiles.Single(p => p.MCC == "255" && p.MNC == "02").BalanceCommands);

            const string legacy = "<GPRS><Configuration brand=\"Op\" mcc=\"255\" mnc=\"07\" initstring=\"AT+CGDCONT=1,&quot;IP&quot;,&quot;op&quot;\" " +
                "phonenumber=\"*99#\" login=\"user\" password=\"pw\" /></GPRS>";
            File.WriteAllText(PathOf("gprs.config"), legacy);
            Restart();
            profiles = Restart().GprsSettings.Settings;

            Assert.Equal(legacy, File.ReadAllText(PathOf("gprs.config.backup")));
            var profile = Assert.Single(profiles);
            Assert.Equal(new[] { "Op", "255", "07", "AT+CGDCONT=1,\"IP\",\"op\"", "*99#", "user", "pw", "*100#|*121#" },
                new[] { profile.Name, profile.MCC, profile.MNC, profile.InitializeCommand, profile.Number, profile.Login, profile.Password, profile.BalanceCommands });
        }

        [Fact]
        public void OutsideEditIsReloaded()
        {
            Restart();
            var edited = new Settings { Version = Settings.CurrentVersion, NotSendPaymentsLimit = 42 };
            using (var reloaded = new ManualResetEventSlim())
            {
                manager.PropertyChanged += (s, e) =>
                {
                    if (manager.Settings.NotSendPaymentsLimit == 42)
                        reloaded.Set();
                };
                using (var writer = new StreamWriter(PathOf("garvifen.config")))
                    new XmlSerializer(typeof(Settings)).Serialize(writer, edited);

                Assert.True(reloaded.Wait(TimeSpan.FromSeconds(15)));
            }
        }
    }
}
