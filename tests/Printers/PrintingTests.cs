// Receipt printers: a receipt printed through CheckPrint onto the ESC/POS printer whose port is a
// file standing in for the device, and both factories choosing printers from the settings.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Garvifen.Common.BusinessObjects.Printers;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using PrintersManager;
using SettingsConfig;
using SettingsConfig.Sections;
using Tests.SettingsConfig;
using Utilities;
using Xunit;

namespace Tests.Printers
{
    [Collection("Kiosk settings files")]
    public class PrintingTests : IDisposable
    {
        /// <summary>
        /// Puts the kiosk's settings files aside and brings them back afterwards.
        /// </summary>
        private readonly SettingsManagerTests settingsFiles = new SettingsManagerTests();
        private readonly Settings registeredSettings = DependencyManager.Resolve<Settings>();
        private readonly SettingsManager registeredManager = DependencyManager.Resolve<SettingsManager>();
        private readonly SettingsManager manager = SettingsManagerTests.Start();
        private readonly List<string> ports = new List<string>();
        private readonly List<IPrinter> opened = new List<IPrinter>();

        public PrintingTests()
        {
            DependencyManager.RegisterDependency(manager);
            DependencyManager.RegisterDependency(manager.Settings);
        }

        public void Dispose()
        {
            opened.ForEach(p => p.Close());
            ports.ForEach(File.Delete);
            DependencyManager.RegisterDependency(registeredSettings);
            DependencyManager.RegisterDependency(registeredManager);
            manager.Dispose();
            settingsFiles.Dispose();
        }

        private PrintersSettingsView Printers
        {
            get { return new PrintersSettingsView(manager.Settings.PrintersSettings); }
        }

        /// <summary>
        /// A file that stands in for a printer on that port; a missing file is an absent device.
        /// </summary>
        private string Port(bool present = true)
        {
            var port = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            ports.Add(port);
            if (present)
                File.WriteAllBytes(port, new byte[0]);
            return port;
        }

        /// <summary>
        /// Enumerates the search to its end, keeping what it found in found. The factories post
        /// SearchEnded through an AsyncOperation they never complete, which xunit's context of a
        /// test would wait for, so the search runs without a context.
        /// </summary>
        private List<IPrinter> Search(IPrinterFactory factory, List<IPrinter> found = null)
        {
            found = found ?? new List<IPrinter>();
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                foreach (var printer in factory.SearchPrinters())
                    found.Add(printer);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
                opened.AddRange(found);
            }
            return found;
        }

        private static string Describe(IPrinter printer)
        {
            return printer.Name + "@" + printer.PortName;
        }

        [Fact]
        public void ReceiptIsWrittenAsEscPosToThePort()
        {
            var port = Port();
            var printer = new global::Printers.Printers.Epson.Epson(port);
            printer.Open();
            opened.Add(printer);
            var parameters = new StringDictionary { { "sum", "12,50" } };

            new CheckPrint().PrintCheck(new List<IPrinter> { printer }, "<check type=\"image\">x</check>", parameters, false);
            new CheckPrint().PrintCheck(new List<IPrinter> { printer }, "<check><b>Комісія %sum% ІіҐґЄєЇї</b><br/><barcode>0305</barcode></check>", parameters, true);
            printer.Close();

            var bytes = File.ReadAllBytes(port);
            Assert.Equal(new byte[] { 0x1D, 0x76, 0x30, 0x00, 64, 0 }, bytes.Take(6));
            var text = Encoding.GetEncoding(1251).GetString(bytes);
            var bold = text.IndexOf("\x1B!\x08", StringComparison.Ordinal);
            Assert.True(bold >= 0 && bold < text.IndexOf("Комісія 12,50 ІіҐґЄєЇї", StringComparison.Ordinal));
            Assert.Contains("\x1D\x6B\x49\x06{B0305", text);
            Assert.Equal(new byte[] { 0x1B, 0x40, 0x1B, 0x74, 46, 0x1D, 0x56, 0x42, 0x00 }, bytes.Skip(bytes.Length - 9));

            var absent = new global::Printers.Printers.Epson.Epson(Port(false));
            Assert.Equal(StatusCode.StatusNotFound, Assert.Throws<PrinterException>(() => absent.Open()).StatusCode);
            Assert.Throws<PrinterException>(() => new global::Printers.Printers.Epson.Epson(null).Open());
        }

        [Fact]
        public void LegacyFactoryFindsBothConfiguredPrintersAndRemembersTheFirst()
        {
            var first = Port();
            var second = Port();
            Printers.Set(0, "Epson", first).Set(1, "Custom", second);

            var found = Search(new global::Printers.PrinterFactory());

            Assert.Equal(new[] { "Epson@" + first, "Custom@" + second }, found.Select(Describe));
            Assert.Equal(new[] { "Epson", first }, new[] { Printers[0].LastUsedPrinter, Printers[0].LastUsedPort });

            new CheckPrint().PrintCheck(found, "<check>second</check>", new StringDictionary(), false, true);
            found[1].Close();
            Assert.Contains("second", File.ReadAllText(second));

            // Two printers of one brand: each is found on its own port.
            opened.ForEach(p => p.Close());
            var third = Port();
            Printers.Set(0, "Epson", first).Set(1, "Epson", third);
            Assert.Equal(new[] { "Epson@" + first, "Epson@" + third }, Search(new global::Printers.PrinterFactory()).Select(Describe));
        }

        [Fact]
        public void LegacyFactoryFallsBackOnTheLastUsedPrinterAndKeepsTheSecondPrintersBrandOut()
        {
            var last = Port();
            Printers.Set(0, "", "");
            Printers[0].LastUsedPrinter = "Star";
            Printers[0].LastUsedPort = last;
            Assert.Equal(new[] { "Star@" + last }, Search(new global::Printers.PrinterFactory()).Select(Describe));

            var shared = Port();
            Printers.Set(0, "", shared).Set(1, "WINSPU", shared);
            Printers[0].LastUsedPrinter = "";
            opened.ForEach(p => p.Close());
            Assert.Equal(new[] { "Custom@" + shared, "WINSPU@" + shared }, Search(new global::Printers.PrinterFactory()).Select(Describe));
        }

        [Fact]
        public void LegacyFactoryFailsWhenAConfiguredPrinterIsAbsent()
        {
            Printers.Set(0, "Epson", Port(false));
            Printers[0].LastUsedPrinter = "Epson";
            var error = Assert.Throws<PrinterException>(() => Search(new global::Printers.PrinterFactory()));
            Assert.Equal(StatusCode.StatusNotFound, error.StatusCode);
            Assert.Equal("", Printers[0].LastUsedPrinter);

            var first = Port();
            Printers.Set(0, "Epson", first).Set(1, "Zebra", Port(false));
            var found = new List<IPrinter>();
            Assert.Throws<PrinterException>(() => Search(new global::Printers.PrinterFactory(), found));
            Assert.Equal(new[] { "Epson@" + first }, found.Select(Describe));
        }

        [Fact]
        public void ManagerFactoryFindsEachEntryByTypeLastUsedOrAnyAndAppliesItsSettings()
        {
            var epson = Port();
            var star = Port();
            var any = Port();
            Printers.Set(0, "Epson", epson).Set(1, "", "").Set(2, "Zebra", Port(false)).Set(3, "", any);
            Printers[0].CharSize = 24;
            Printers[0].CutAfterPrint = true;
            Printers[1].LastUsedPrinter = "Star";
            Printers[1].LastUsedPort = star;
            var factory = new PrinterFactory();
            using (var ended = new ManualResetEventSlim())
            {
                factory.SearchEnded += (s, e) => ended.Set();

                var found = Search(factory);

                Assert.True(ended.Wait(TimeSpan.FromSeconds(10)));
                Assert.Equal(new[] { "Epson@" + epson, "Star@" + star }, found.Take(2).Select(Describe));
                Assert.Equal(any, found[2].PortName);
                Assert.Equal(3, found.Count);
                Assert.True(found[0].CuttAfterPrint);
                Assert.Equal(24, found[0].FontSettings.CharSize);
            }
        }

        /// <summary>
        /// Sets printer entries by index, adding the missing ones.
        /// </summary>
        private class PrintersSettingsView
        {
            private readonly PrintersSettings settings;

            public PrintersSettingsView(PrintersSettings settings)
            {
                this.settings = settings;
            }

            public PrinterTypeSettings this[int index]
            {
                get { return settings[index]; }
            }

            public PrintersSettingsView Set(int index, string type, string port)
            {
                while (settings.Printers.Count <= index)
                    settings.Printers.Add(new PrinterTypeSettings());
                settings[index].Type = type;
                settings[index].Port = port;
                return this;
            }
        }
    }
}
