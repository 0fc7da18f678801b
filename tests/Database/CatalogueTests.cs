// The service catalogue as the remote controller stores it from the server and the menus, search,
// dictionaries and media checks read it back.
using System.Collections.Generic;
using System.Linq;
using Garvifen.Common.BusinessObjects;
using Xunit;

namespace Tests.Database
{
    public class CatalogueTests : DatabaseTest
    {
        private static ServiceInfo Info(int id, int? buttonId, int? priority, params ServicePageParam[] parameters)
        {
            var info = new ServiceInfo
            {
                Service = new Service
                {
                    ServiceID = id, ServiceName = "Service " + id, Activated = true, OnlineValidation = id == 10, PayMax = 5000.5m,
                    GroupPriority = priority, ParentButtonId = buttonId, SearchKeys = id == 12 ? null : "phone " + id,
                    ServicesGroup = new ServicesGroup { GroupID = 1, GroupName = "Mobile" },
                    Provider = new Provider { ProviderID = 2, ProviderName = "Operator" },
                    Currency = new Currency { CurrencyID = 1, CurrencyName = "Hryvnia", CurrencyShortName = "UAH" },
                    Language = new List<ServicePageLangParam> { new ServicePageLangParam { LangID = 1, LangDictID = 5, LangServID = id, Value = "[Text:Pay " + id + "]" } },
                    ServiceParams = parameters.ToList()
                }
            };
            info.PayCommissions.Add(new Commission { ServiceID = id, CommissionRate = 1.5m, AmountFrom = 1, PaymentMethod = PaymentMethod.Cash });
            return info;
        }

        private static Multimedia Image(int id)
        {
            return new Multimedia { MultimediaId = id, MultimediaTypeId = 1, MultimediaCatalog = "img", MultimediaName = id + ".png", MultimediaMd5 = "md5" };
        }

        private void StoreCatalogue()
        {
            Db.UpdateButtonsInfo(new ButtonInfo { ID = 100, GroupId = 1, Name = "Operators", TypeID = 0, Activated = true, UniversalImage = Image(8) });
            Db.UpdateServicesInfo(Info(10, 100, 1,
                new ServicePageParam { PageParamId = 1, PageParamName = "ServiceIdentity", VarcharValue = "mob-10", PageParamType = 1 },
                new ServicePageParam { PageParamId = 2, PageParamName = "Group", VarcharValue = "Limits", PageParamType = 1 },
                new ServicePageParam { PageParamId = 3, ParentPageParamId = 2, PageParamName = "Max", VarcharValue = "500", PageParamType = 1 },
                new ServicePageParam { PageParamId = 4, PageParamName = "Logo", PageParamType = 3, NumberValue = 7, Multimedia = Image(7) }), "h10");
            Db.UpdateServicesInfo(Info(11, 100, 0), "h11");
            Db.UpdateServicesInfo(Info(12, null, 0), "h12");
        }

        [Fact]
        public void AServiceIsStoredWithItsGroupProviderCurrencyCommissionsAndParameters()
        {
            StoreCatalogue();

            var service = Db.GetServiceInfo(10);
            Assert.Equal("Service 10", service.Service.ServiceName);
            Assert.Equal(5000.5m, service.Service.PayMax);
            Assert.Equal("Mobile", service.Service.ServicesGroup.GroupName);
            Assert.Equal("Operator", service.Service.Provider.ProviderName);
            Assert.Equal("UAH", service.Service.Currency.CurrencyShortName);
            Assert.Equal(1.5m, service.PayCommissions.Single().CommissionRate);
            Assert.Equal("h10", Db.ExistingServices[10]);
            Assert.Equal(10, Db.ServiceByIdentity("mob-10").Service.ServiceID);
            Assert.True(Db.HasServiceWithIdentity("mob-10"));
            Assert.True(Db.IsOnlineValidated(10));
            Assert.False(Db.IsOnlineValidated(11));

            var parameters = Db.ServiceDataDictionary[10];
            Assert.Equal(new[] { "ServiceIdentity", "Group", "Logo" }, parameters.Select(p => p.Name));
            Assert.Equal("500", parameters[1].InnerParameters.Single().StringValue);
            Assert.True(parameters[1].IsComplex);
            Assert.True(parameters[2].IsImage);

            var changed = Info(11, 100, 0);
            changed.PayCommissions[0].CommissionRate = 2m;
            changed.Service.Language[0].Value = "[Text:Pay again]";
            Db.UpdateServicesInfo(changed, "h11b");
            Assert.Equal(2m, Db.GetServiceInfo(11).PayCommissions.Single().CommissionRate);
            Assert.Equal("Pay again", Db.FillLanguageDictionary(1)[5]["Text"][11]);

            Db.DeleteServiceInfoById(10);
            Assert.Null(Db.GetServiceInfo(10));
            Assert.False(Db.ServiceDataDictionary.ContainsKey(10));
            Assert.Null(Db.GetMultimedia(7));
            Assert.Equal(new[] { 11, 12 }, Db.ExistingServices.Keys.OrderBy(k => k));
        }

        [Fact]
        public void ServicesWithMediaAreCompleteOnlyAfterTheMediaCheck()
        {
            StoreCatalogue();
            Assert.Equal(2, Db.ServicesCount);

            Assert.Equal(new[] { 7, 8 }, Db.MultimediasForService(10).Select(m => (int)m.MultimediaId).OrderBy(i => i));
            Assert.Equal("8.png", Db.GetMultimedias(new[] { 8 })[8].MultimediaName);

            Assert.Equal(1, Db.UpdateServicesIntegrityByMultimedias(new[] { Image(7) }));
            Assert.Equal(new[] { 10 }, Db.NotValidServicesList);
            Assert.Equal(2, Db.ServicesCount);
            Db.UpdateServicesIntegrity(true);
            Assert.Equal(3, Db.ServicesCount);
            Assert.Empty(Db.NotValidServicesList);
        }

        [Fact]
        public void MenusListButtonsAndServicesMostPaidFirst()
        {
            StoreCatalogue();
            Db.UpdateServicesIntegrity(true);
            Db.ExecuteOtherQuery("INSERT INTO SERVICE_RATES (service_id, payment_count) VALUES (11, 30), (12, 5)");

            var group = Db.GetServicesForGroup(1);
            Assert.Equal(100, group[0].ButtonInfo.ID);
            Assert.Equal(8m, group[0].ButtonInfo.UniversalImage.MultimediaId);
            Assert.Equal(12, group[1].Service.ServiceID);

            Assert.Equal(new[] { 10, 11 }, Db.GetServicesForButton(100).Select(s => s.Service.ServiceID));
            Assert.Equal("Operators", Db.GetButtonInfo(100).Name);
            Assert.Equal(100, Db.ButtonInfoToShow(11).ID);
            Assert.Equal(new[] { 11, 10 }, Db.ServicesForSearch.Select(s => s.Service.ServiceID));
            Assert.Equal(30, Db.ServicesForSearch[0].PaymentCount);
        }

        [Fact]
        public void LanguageTextsAreSplitIntoTextTagAndContent()
        {
            StoreCatalogue();
            Db.UpdateLanguages(new List<ServicePageLangParam>
            {
                new ServicePageLangParam { LangID = 1, LangDictID = 5, Value = "[Tag:btn][Content:sum][Text:Pay]" },
                new ServicePageLangParam { LangID = 3, LangDictID = 5, Value = "Pay now" }
            });

            var ukrainian = Db.FillLanguageDictionary(Db.GetLanguageId("Ukrainian"));
            Assert.Equal("Pay", ukrainian[5]["Text"][0]);
            Assert.Equal("btn", ukrainian[5]["Tag"][0]);
            Assert.Equal("sum", ukrainian[5]["Content"][0]);
            Assert.Equal("Pay 11", ukrainian[5]["Text"][11]);
            Assert.Equal("Pay now", Db.FillLanguageDictionary(3)[5]["Text"][0]);
            Assert.Null(Db.FillLanguageDictionary(2));
            Assert.Equal(2, Db.LanguagesCount);
        }
    }
}
