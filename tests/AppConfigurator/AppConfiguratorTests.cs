// DependencyConfigurator, the program's composition root: what Register binds with and without a
// terminal certificate, the printer factory it hands out, the loaders, and the start and stop of
// the registered modules in their priority order. Register makes the settings manager, which asks
// WPF whether it runs in the designer, so its tests run only where WPF is (not under Mono).
// DependencyManager is emptied for each test and given back its registrations afterwards (other
// areas' tests share it), and the kiosk's settings files are put aside and brought back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using AppConfigurator;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Enums;
using Garvifen.Terminal.Modules;
using Interfaces;
using Interfaces.CashValidator;
using Interfaces.ClientService;
using Interfaces.Printers;
using Interfaces.DB;
using Interfaces.Language;
using Interfaces.UI;
using Moq;
using Repositories.Dictionary;
using Repositories.Language;
using SettingsConfig;
using Tests.BusinessObjects;
using Tests.ClientServices;
using Tests.SettingsConfig;
using Utilities;
using Xunit;

namespace Tests.AppConfigurator
{
    public class AppConfiguratorTests : KioskTest, IDisposable
    {
        private static readonly FieldInfo Registrations = typeof(DependencyManager).GetField("Dependencies", BindingFlags.NonPublic | BindingFlags.Static);
        /// <summary>
        /// Taken by the field initializer, so before the base constructors register anything.
        /// </summary>
        private readonly List<KeyValuePair<Type, Func<object>>> saved = TakeRegistrations();
        private readonly List<string> started = new List<string>();
        private SettingsManagerTests settingsFiles;
        private Action restoreLanguages;

        private static List<KeyValuePair<Type, Func<object>>> TakeRegistrations()
        {
            var registrations = (List<KeyValuePair<Type, Func<object>>>)Registrations.GetValue(null);
            var result = new List<KeyValuePair<Type, Func<object>>>(registrations);
            registrations.Clear();
            return result;
        }

        public new void Dispose()
        {
            var settingsManager = DependencyManager.Resolve<SettingsManager>();
            if (settingsManager != null)
                settingsManager.Dispose();
            foreach (var layer in DependencyManager.DependenciesOfType<TerminalDbLayer>())
                layer.Uninitialize();
            base.Dispose();
            if (settingsFiles != null)
                settingsFiles.Dispose();
            if (restoreLanguages != null)
                restoreLanguages();
            TakeRegistrations();
            ((List<KeyValuePair<Type, Func<object>>>)Registrations.GetValue(null)).AddRange(saved);
        }

        /// <summary>
        /// Registers as the program does, with a user interface that does nothing. Modules capture
        /// the synchronization context they are made in, and xunit's would wait for their
        /// operations to end, so registration runs on a pool thread.
        /// </summary>
        private List<KeyValuePair<Type, Func<object>>> Register()
        {
            settingsFiles = new SettingsManagerTests();
            Task.Run(() => DependencyConfigurator.Register(Mock.Of<IUIManager>())).Wait();
            return (List<KeyValuePair<Type, Func<object>>>)Registrations.GetValue(null);
        }

        /// <summary>
        /// The database interfaces but IDBManager.
        /// </summary>
        private static object[] DatabaseBindings(List<KeyValuePair<Type, Func<object>>> registrations)
        {
            return registrations.Where(o => o.Key.Namespace == "Interfaces.DB" && o.Key != typeof(IDBManager)).Select(o => o.Value()).ToArray();
        }

        [DataHolderRulesTests.WpfFact]
        public void WithoutACertificateRegisterBindsEveryInterfaceAndTheStandInDatabase()
        {
            var registrations = Register();

            Assert.Equal(65, registrations.Count);
            // Only what follows the payment in progress and the validator the receiver starts is empty.
            var empty = new[] { typeof(IClientService), typeof(ICashValidator), typeof(IBaseCashValidator) };
            Assert.All(registrations.Where(o => !empty.Contains(o.Key)), o => Assert.IsAssignableFrom(o.Key, o.Value()));
            Assert.IsType<TerminalDbLayer>(DependencyManager.Resolve<IDBManager>());
            var database = DatabaseBindings(registrations);
            Assert.Equal(25, database.Length);
            Assert.All(database, o => Assert.IsType<DummyTerminalDbLayer>(o));
        }

        [DataHolderRulesTests.WpfFact]
        public void WithACertificateTheRealDatabaseServesEveryDatabaseInterface()
        {
            Db.Uninitialize();
            ImportCertificate(7);
            var database = DatabaseBindings(Register());

            var layer = Assert.IsType<TerminalDbLayer>(database[0]);
            Assert.All(database, o => Assert.Same(layer, o));
            Assert.Same(layer, DependencyManager.Resolve<IDBManager>());
        }

        [DataHolderRulesTests.WpfFact]
        public void ThePrinterFactoryFollowsTheSettingAtEachResolve()
        {
            Register();
            var printers = DependencyManager.Resolve<Settings>().PrintersSettings;

            printers.UsePrinterManager = true;
            Assert.IsType<global::PrintersManager.PrinterFactory>(DependencyManager.Resolve<IPrinterFactory>());
            printers.UsePrinterManager = false;
            Assert.IsType<global::Printers.PrinterFactory>(DependencyManager.Resolve<IPrinterFactory>());
        }

        /// <summary>
        /// The languages' shared state as the program has it at start (no dictionary registered, no
        /// language chosen); gives back what undoes it.
        /// </summary>
        private static Action NewLanguages()
        {
            var fields = new[] { "cultureInfo", "dictionary", "setting" }.Select(o => typeof(LanguageContext).GetField(o, BindingFlags.NonPublic | BindingFlags.Static)).ToArray();
            var values = fields.Select(o => o.GetValue(null)).ToArray();
            var dictionaries = LanguageContext.RegisteredDictionaries.ToArray();
            foreach (var field in fields)
                field.SetValue(null, null);
            LanguageContext.RegisteredDictionaries.Clear();
            return () =>
            {
                for (var i = 0; i < fields.Length; i++)
                    fields[i].SetValue(null, values[i]);
                LanguageContext.RegisteredDictionaries.Clear();
                foreach (var item in dictionaries)
                    LanguageContext.RegisteredDictionaries.Add(item.Key, item.Value);
            };
        }

        private class Module : IInitializable
        {
            private readonly List<string> log;
            private readonly string name;

            protected Module(List<string> log, InitializePriority priority, string name)
            {
                this.log = log;
                this.name = name;
                InitPriority = priority;
            }

            public InitializePriority InitPriority { get; private set; }
            public bool IsInitialized { get; private set; }

            public void Initialize()
            {
                log.Add("+" + name);
                IsInitialized = true;
            }

            public void Uninitialize()
            {
                log.Add("-" + name);
                IsInitialized = false;
            }
        }

        private sealed class Watcher : Module
        {
            public Watcher(List<string> log) : base(log, InitializePriority.LOWEST, "watcher") { }
        }

        private sealed class Sender : Module
        {
            public Sender(List<string> log) : base(log, InitializePriority.Sender, "sender") { }
        }

        private sealed class Database : Module
        {
            public Database(List<string> log) : base(log, InitializePriority.Low, "db") { }
        }

        [Fact]
        public void InitializeLoadsTheRegisteredDictionariesAndStartsEachModuleOnceByPriority()
        {
            SaveService(301, 1, 100, new Commission[0], Param(1, "EntryPage", "Other/Enter"));
            var dictionary = new XmlServiceDictionary();
            DependencyManager.RegisterDependency<IServiceDictionary>(dictionary);
            restoreLanguages = NewLanguages();
            var language = new LanguageContext();
            var languageLoaded = new ManualResetEvent(false);
            language.PropertyChanged += (o, e) => languageLoaded.Set();
            DependencyManager.RegisterDependency<ILanguageContext>(language);
            DependencyManager.RegisterDependency(new Watcher(started));
            DependencyManager.RegisterDependency(new Sender(started));
            var database = new Database(started);
            DependencyManager.RegisterDependency(database);
            DependencyManager.RegisterDependency<IInitializable>(database);

            DependencyConfigurator.Initialize();
            DependencyConfigurator.Initialize();
            Assert.Equal(new[] { "+db", "+sender", "+watcher" }, started);
            Assert.True(languageLoaded.WaitOne(TimeSpan.FromSeconds(30)));
            Assert.Equal("uk-UA", language.Culture.Name);
            Assert.True(SpinWait.SpinUntil(() => dictionary.Data != null, TimeSpan.FromSeconds(30)));
            Assert.Equal("Other/Enter", dictionary.GetValue<string>(301, "EntryPage"));

            started.Clear();
            DependencyConfigurator.UnregisterAndUninitialize();
            Assert.Equal(new[] { "-watcher", "-sender", "-db" }, started);
        }
    }
}
