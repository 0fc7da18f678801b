// The byte format of the ...Zip server calls, the kiosk map in the database and the request cache.
using System.Collections.Generic;
using System.Linq;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Archiver;
using Garvifen.Common.BusinessObjects.Map;
using Garvifen.Common.BusinessObjects.NonCashPayments;
using Xunit;

namespace Tests.BusinessObjects
{
    public class ArchiverSerializerTests
    {
        [Fact]
        public void ServiceInfoSurvivesTheZipRoundTrip()
        {
            var info = new ServiceInfo
            {
                Service = new Service { ServiceID = 42, ServiceName = "Mobile", PayMax = 500m, Currency = new Currency { CurrencyShortName = "UAH" } },
                IsNewService = true
            };
            info.PayCommissions.Add(new Commission { CommissionID = 3, CommissionRate = 0.01m, PaymentMethod = PaymentMethod.BankCard });

            var copy = ArchiverSerializer.ExtractObject<ServiceInfo>(ArchiverSerializer.ArchiveObject(info));

            Assert.Equal(42, copy.Service.ServiceID);
            Assert.Equal(500m, copy.Service.PayMax);
            Assert.Equal("UAH", copy.Service.Currency.CurrencyShortName);
            Assert.True(copy.IsNewService);
            Assert.Equal(PaymentMethod.BankCard, copy.PayCommissions.Single().PaymentMethod);
        }

        [Fact]
        public void AnArrayReadsBackAsAListAndTheMapKeepsItsLocations()
        {
            var events = new[] { new EventLog { EventLogID = 1, BinData = "a" }, new EventLog { EventLogID = 2 } };
            var list = new ArchiverSerializer<List<EventLog>>().ExtractObject(ArchiverSerializer.ArchiveObject(events));
            Assert.Equal(new[] { 1, 2 }, list.Select(o => o.EventLogID));

            var map = new KioskMap
            {
                Locations = new List<MapLocation> { new MapLocation(50.45, 30.52) { TownName = "Kyiv" } },
                Image = new Multimedia { MultimediaId = 9, MultimediaName = "map.png" }
            };
            var mapCopy = ArchiverSerializer.ExtractObject<KioskMap>(new ArchiverSerializer<KioskMap>().ArchiveObject(map));
            Assert.Equal(map.Locations[0], mapCopy.Locations[0]);
            Assert.Equal("map.png", mapCopy.Image.MultimediaName);
        }

        [Fact]
        public void PlainSerializerKeepsValidationAnswersAsBytesAndText()
        {
            var answer = new OutValidateArgs { ValidateResult = true, ValidateMessage = "ok" };
            answer["amount"] = 12.5m;
            var copy = Serializer.ExtractObject<OutValidateArgs>(new Serializer<OutValidateArgs>().WriteObject(answer));
            Assert.True(copy.ValidateResult);
            Assert.Equal(12.5m, copy["amount"]);
            // The server names the kinds of its variables; the other names of a requisite read as one.
            answer.Vars.Add(new Variable("street_id", "7", VariableType.Text));
            var written = Serializer.WriteToString(answer);
            Assert.Contains("<VarType>Requisite</VarType>", written);
            foreach (var kind in new[] { "UserEntered", "Persistent", "Service", "String", "Text", "UTF8" })
                Assert.Equal(VariableType.Requisite, Serializer.ExtractObject<OutValidateArgs>(written.Replace(">Requisite<", ">" + kind + "<")).Vars.Last().VarType);

            var text = Serializer.WriteToString(new[] { new Payment { PayID = 5, Properties = "a=1;" } });
            Assert.Equal(5L, Serializer.ExtractObject<List<Payment>>(text).Single().PayID);
        }
    }
}
