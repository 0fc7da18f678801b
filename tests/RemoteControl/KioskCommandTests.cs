// The commands that act on the kiosk itself: remote encashment, the server's SQL, the settings kept
// in the database, the bill validator (the stand-in driver on a file port), the configuration
// sent as JSON, and a new terminal certificate.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Certificates;
using Garvifen.Terminal.Modules;
using Interfaces;
using Interfaces.CashValidator;
using Interfaces.CashValidator.Enums;
using Interfaces.DB.Enums;
using Interfaces.PaymentReceiver;
using Moq;
using Newtonsoft.Json;
using PaymentModules;
using RemoteController.Model;
using SettingsConfig;
using Xunit;
using StandInValidator = Garvifen.Terminal.Devices.Validators.CashValidator.CashValidator;

namespace Tests.RemoteControl
{
    public class KioskCommandTests : RemoteControlTest
    {
        /// <summary>
        /// The stand-in bill validator, open on a file port, as the payments receiver hands it out.
        /// </summary>
        private ICashValidator Validator()
        {
            string port = Path.GetTempFileName();
            Files.Add(port);
            var validator = StandInValidator.Create(Validators.CashCode, port);
            validator.Open();
            Register(validator);
            return validator;
        }

        [Fact]
        public void RemoteEncashmentClosesTheOpenCassette()
        {
            long cassetteId = Db.OpenCassette(1000, TerminalId);
            Register(Mock.Of<IPaymentsReceiver>(o => o.State == PrState.ReadyToWork));
            Register<IEncashmentManager>(new EncashmentManager());

            Assert.True(Run("RemoteEncashment\tuser_id=4").Single().ExecutedSuccess);
            var closed = Server.Received<Cassette>("CloseCassette").Single();
            Assert.Equal(cassetteId, closed.CassetteID);
            Assert.Equal(4, closed.RemovedBy);
            Assert.Equal(0, Db.LastOpenCassetteId);
        }

        [Fact]
        public void QueriesRunOnTheKioskDatabaseAndSelectResultsAreMailedZipped()
        {
            using (var smtp = new SmtpServer())
            {
                Server.State.Smtp = new SmtpSettings { Host = "127.0.0.1", Port = smtp.Port, Username = "kiosk@example.com", Password = "secret" };

                var statuses = Run("ExecuteQuery\tcomment=add\tinsert into KIOSK_PROPERTIES (key, value) values ('Extra', 'forty-two')",
                    "ExecuteQuery\tURI=support@example.com\tselect value from KIOSK_PROPERTIES where key = 'Extra'");

                Assert.All(statuses, o => Assert.True(o.ExecutedSuccess));
                Assert.Equal("Вставлено 1 строк.", statuses[0].ErrorMessage);
                Assert.Equal("forty-two", Db.GetKioskProperty("Extra"));
                var attachment = Regex.Match(smtp.Messages.Single(), @"name=""?queryResults\.txt\.zip[\s\S]*?\r?\n\r?\n([A-Za-z0-9+/=\r\n]+)").Groups[1].Value;
                using (var zip = new ZipArchive(new MemoryStream(System.Convert.FromBase64String(attachment))))
                    Assert.Contains("forty-two", new StreamReader(zip.GetEntry("queryResults.txt").Open()).ReadToEnd());
            }

            // With the mail server gone the results are not delivered, and the command fails.
            Assert.False(Run("ExecuteQuery\tURI=support@example.com\tselect value from KIOSK_PROPERTIES where key = 'Extra'").Single().ExecutedSuccess);
        }

        [Fact]
        public void SettingsKeptInTheDatabaseAreChanged()
        {
            Db.AddToKioskConfigSettings(KioskConfigParameters.VirtualPortSecurity, "False", null);
            Db.AddToKioskConfigSettings(KioskConfigParameters.EnableRoute, "True", 1);

            // Route updating is only ever switched off here: switched on, the kiosk rewrites routes.
            var statuses = Run("DisableAuthorizationLock\tduration=30", "UpdateVirtualPortSecurity", "UpdateEnableRoute\tuser_id=4;enable_route=false");

            Assert.All(statuses, o => Assert.True(o.ExecutedSuccess));
            Assert.Equal(30, Db.GetLastUnlocker().DurationInMinutes);
            Assert.Equal("True", Db.GetConfigValue(KioskConfigParameters.VirtualPortSecurity));
            Assert.Equal("False", Db.GetConfigValue(KioskConfigParameters.EnableRoute));
            Assert.False(Settings.NetworkSettings.EnableRouteUpdating);
        }

        [Fact]
        public void ValidatorIsOpenedAgain()
        {
            var validator = Validator();
            validator.Close();

            Assert.True(Run("ReinitializeValidator").Single().ExecutedSuccess);
            Assert.True(validator.IsOpen);
        }

        [Fact]
        public void ConfigurationSentAsJsonIsCopiedOntoTheSettingsAndSaved()
        {
            var configuration = new UpdateConfigurationCommand
            {
                UserId = 4,
                UiConfiguration = new UiConfiguration { Language = Settings.UISettings.Language, Skin = "Dark" },
                NetworkConfiguration = new NetworkConfiguration { RetryCount = 9 },
                LoggerConfiguration = new LoggerConfiguration { DbLoggerBufferSize = 20 },
                ValidatorConfiguration = new ValidatorConfiguration { SecureMode = true },
                PrintersConfiguration = new PrintersConfiguration { WorkWithoutPrinter = true, Printers = new List<PrinterTypeSettings> { new PrinterTypeSettings { Type = "Epson", Port = "COM3", CharSize = 10 } } }
            };

            int statuses = Statuses.Count;
            Assert.True(Run("UpdateKioskConfiguration\t" + JsonConvert.SerializeObject(configuration)).First().ExecutedSuccess);
            // After its success report the command saves the settings again and then restarts the
            // kiosk; the restart fails here and is reported as a second status, so the file is read
            // once that save is done.
            Assert.True(SpinWait.SpinUntil(() => Statuses.Count >= statuses + 2, Wait));
            Assert.Equal(9, Settings.NetworkSettings.RetryCount);
            Assert.Equal("Dark", Settings.UISettings.Skin);
            Assert.Equal(20, Settings.LoggerSettings.DbLoggerBufferSize);
            Assert.True(Settings.ValidatorSettings.SecureMode);
            Assert.True(Settings.PrintersSettings.WorkWithoutPrinter);
            var printer = Settings.PrintersSettings.Printers.Single();
            Assert.Equal(new object[] { "Epson", "COM3", 10 }, new object[] { printer.Type, printer.Port, printer.CharSize });
            Assert.Contains("<RetryCount>9</RetryCount>", File.ReadAllText(Path.Combine(SettingsManager.SettingsPath, "garvifen.config")));
        }

        [Fact]
        public void CertificateRequestCarriesTheKiosksIdsAndSerials()
        {
            var validator = Validator();

            var status = Run("GenerateCertificate\tuser_id=4;kiosk_id=7").First();

            var request = Server.Received<CertificateGenerationArgs>("GenerateCertificate").Single();
            Assert.Equal(new object[] { 7, 4, Certificates.Current.SerialNumber, validator.SerialNumber }, new object[] { request.KioskID, request.UserID, request.CertificateSerial, request.BillAcceptorSerialNumber });
            // The stand-in server issues the PFX on the .NET Framework only; under Mono its fault
            // comes back as the command's failure, so nothing is imported or re-keyed here.
            Assert.False(status.ExecutedSuccess);
        }
    }
}
