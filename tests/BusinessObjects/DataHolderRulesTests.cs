// Rules that the business objects carry themselves: the validation answer's request string, seat
// counts of a hall, printer port names, template JSON, stored payment properties, media checks
// and the helpers that number payments and open vouchers.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Entertainments;
using Garvifen.Common.BusinessObjects.NonCashPayments;
using Garvifen.Common.BusinessObjects.Printers;
using Garvifen.Common.BusinessObjects.Templates;
using Newtonsoft.Json;
using Xunit;

namespace Tests.BusinessObjects
{
    public class DataHolderRulesTests
    {
        [Fact]
        public void VarsStrSkipsDestinationAndAdvertVariablesAndFlattensValues()
        {
            var answer = new OutValidateArgs();
            answer["a"] = 1;
            answer["dest_name"] = "x";
            answer["check_advertisement"] = "y";
            answer["b"] = "x\r\ny";
            answer["c"] = null;
            answer["long", VariableType.Hidden] = new string('z', 1001);

            Assert.Equal("a=1;b=xy;c=;long=" + new string('z', 1000) + "...;", answer.VarsStr);
            Assert.True(answer.ContainsVariable("dest_name"));
            Assert.Equal(VariableType.Hidden, answer.Vars.Last().VarType);
        }

        /// <summary>
        /// Zone holds a WPF colour, so it loads only where PresentationCore is (not under Mono).
        /// </summary>
        public sealed class WpfFactAttribute : FactAttribute
        {
            public WpfFactAttribute()
            {
                if (Type.GetType("System.Windows.Media.Color, PresentationCore, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") == null)
                    Skip = "PresentationCore is not available here";
            }
        }

        [WpfFact]
        public void HallCountsAvailableTicketsOfAllZones()
        {
            var hall = new Hall
            {
                Sections = new[]
                {
                    new Section { Zones = new[] { new Zone { TicketAvail = 10 }, new Zone() } },
                    new Section { Zones = new[] { new Zone { TicketAvail = 5, TicketPrice = 0m, Description = "Balcony" } } }
                }
            };
            Assert.Equal(15, hall.AvailableTickets);
            Assert.Equal("Balcony", hall.Sections[1].Zones[0].Info);
        }

        [Fact]
        public void PrinterPortDependsOnTheTypeAndLosesItsColon()
        {
            var settings = new PrinterTypeSettings { Type = "Custom", Port = "COM3:", Name = "Kiosk", LastUsedPort = "Auto" };
            Assert.Equal("COM3", settings.PortName);
            Assert.Null(settings.Name);
            Assert.Null(settings.LastUsedPortName);

            var changed = new System.Collections.Generic.List<string>();
            settings.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            settings.Type = "WindowsPrinter";
            Assert.Null(settings.Port);
            Assert.Equal("Kiosk", settings.Name);
            Assert.Contains("IsWindowsPrinter", changed);

            settings.Type = "NoSuchPrinter";
            Assert.Throws<ArgumentException>(() => settings.IsWindowsPrinter);
        }

        [Fact]
        public void PaymentTemplateJsonUsesOnlyShortKeys()
        {
            var template = new PaymentTemplate { Id = 3, Name = "Rent" };
            template.TemplateParams.Add(new PaymentTemplateParams { ParamName = "acc_number" });

            var json = JsonConvert.SerializeObject(template);
            Assert.Contains("\"i\":3", json);
            Assert.DoesNotContain("\"Id\"", json);
            var copy = JsonConvert.DeserializeObject<PaymentTemplate>(json);
            Assert.Equal("Rent", copy.Name);
            Assert.Equal("acc_number", copy.TemplateParams.Single().ParamName);
        }

        [Fact]
        public void StoredPropertiesReadBackUnescaped()
        {
            var payment = new Payment { Properties = "account=a%3Db%3Bc;phone=0501234567;broken;" };
            var parameters = payment.GetParameterDictionary();
            Assert.Equal("a=b;c", parameters["account"]);
            Assert.Equal("0501234567", parameters["phone"]);
            Assert.Equal(2, parameters.Count);
        }

        [Fact]
        public void MediaFileIsValidOnlyWithTheRightHash()
        {
            var media = new Multimedia { MultimediaName = "test-" + Guid.NewGuid().ToString("N") + ".png", MultimediaCatalog = "http://127.0.0.1/media" };
            Assert.Equal("http://127.0.0.1/media/" + media.MultimediaName, media.URL);
            Assert.False(media.IsMD5Valid);
            Directory.CreateDirectory(Path.GetDirectoryName(media.LocalPath));
            File.WriteAllText(media.LocalPath, "image");
            try
            {
                using (var md5 = MD5.Create())
                    media.MultimediaMd5 = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes("image")).Select(b => b.ToString("X2")));
                Assert.True(media.IsMD5Valid);
                media.MultimediaMd5 = new string('0', 32);
                Assert.False(media.IsMD5Valid);
            }
            finally
            {
                File.Delete(media.LocalPath);
            }
        }

        [Fact]
        public void UniqueIdsGrowAndVouchersDecryptWithThePrivateKey()
        {
            var first = DispatcherCommon.GetUniqueId(77, true);
            var second = DispatcherCommon.GetUniqueId(77, true);
            Assert.True(second > first);
            Assert.Equal(77, first >> 32);

            using (var rsa = new RSACryptoServiceProvider(1024))
            {
                var secret = Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes("150.00"), false));
                Assert.Equal("150.00", DispatcherCommon.DecryptData(secret, rsa));
            }
        }
    }
}
