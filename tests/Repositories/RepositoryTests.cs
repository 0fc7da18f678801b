// The repositories over the database: service parameters and mobile services of the service
// dictionary, group settings, the banner choice and the translations with their language change.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using ClientServices;
using Garvifen.Common.BusinessObjects;
using Interfaces;
using Interfaces.ClientService;
using Interfaces.Statistic;
using Moq;
using Repositories;
using Repositories.Dictionary;
using Repositories.Group;
using Repositories.Language;
using System.Threading;
using Tests.ClientServices;
using Xunit;

namespace Tests.Repositories
{
    public class RepositoryTests : KioskTest
    {
        private readonly ClientServiceManager manager = new ClientServiceManager();
        private readonly XmlServiceDictionary dictionary;

        public RepositoryTests()
        {
            Register<IClientServiceManager>(manager);
            dictionary = new XmlServiceDictionary();
            Register<IServiceDictionary>(dictionary);
            Register<IServiceParametersProvider>(dictionary);
        }

        [Fact]
        public void ServiceParametersAreFoundByServiceGroupAndName()
        {
            SaveService(201, 5, 300, new Commission[0],
                Param(1, "EntryPage", "Mobile/Enter"), Param(2, "MaxCount", "5"),
                Param(3, "Group", "Phone"), Param(4, "Codes", "050|066", 3));
            SaveService(202, 5, 50, new Commission[0], Param(1, "Group", "Phone"), Param(2, "Codes", "067", 1));
            dictionary.Load();

            Assert.Equal("Mobile/Enter", dictionary.GetValue<string>(201, "EntryPage"));
            Assert.Equal(5, dictionary.GetValue<int>(201, "MaxCount"));
            Assert.Equal("050|066", dictionary.GetValue<string>(201, "Phone", "Codes"));
            // A group's parameters are not top-level ones, and an unknown group gives the default.
            Assert.Null(dictionary.GetValue<string>(201, "Codes"));
            Assert.Equal("none", dictionary.GetValue(201, "Mail", "Codes", "none"));
            Assert.Null(dictionary.GetValue<int?>(999, "MaxCount"));
            Assert.True(dictionary.GetValue(201, string.Empty, "EntryPage", true));
            Assert.Equal(7, dictionary.GetValue("Absent", 7));

            manager.CurrentItem.Service = Db.GetServiceInfo(201);
            Assert.Equal("Mobile/Enter", dictionary.GetValue<string>("EntryPage"));
            Assert.Equal("050|066", dictionary.GetValue<string>("Phone", "Codes"));

            // The operator's service by the number's prefix, within its limits.
            Assert.Equal(201, dictionary.FindMobileAdditionalService("0661234567").Service.ServiceID);
            Assert.Equal(202, dictionary.FindMobileAdditionalService("0671234567", false, 40m).Service.ServiceID);
            Assert.Null(dictionary.FindMobileAdditionalService("0671234567", false, 100m));
            Assert.Null(dictionary.FindMobileAdditionalService("0661234567", true));
            Assert.Equal(202, dictionary.FindMobileAdditionalService("067", true).Service.ServiceID);
            Assert.Equal(new[] { 201, 202 }, dictionary.AdditionalServices.Select(o => o.Service.ServiceID));
        }

        [Fact]
        public void GroupsTakeTheirSortOrderImageAndUidByGroupId()
        {
            SaveService(7, null, null, new Commission[0],
                Param(1, "SortOrder", "2"), Param(2, "Uid", "1500"), Param(3, "Image", "file:///Media/group7.png"));
            var groups = new XmlGroupDictionary();
            groups.Initialize();

            Assert.True(groups.IsInitialized);
            Assert.Equal(2, groups.GetSortOrder(7));
            Assert.Equal(1500, groups.GetUid(7));
            Assert.Equal(new Uri("file:///Media/group7.png"), groups.GetImage(7));
            Assert.Equal(0, groups.GetSortOrder(8));
            Assert.Null(groups.GetImage(8));
            groups.Uninitialize();
            Assert.Equal(0, groups.GetSortOrder(7));
        }

        [Fact]
        public void BannersOfTheDatabaseComeBeforeThePredefinedOnes()
        {
            var statistics = new Mock<IStatisticAccounter>();
            Register<IStatisticAccounter>(statistics.Object);
            var repository = new BannerRepository();
            Register<global::Interfaces.Repository.IBannerRepository>(repository);

            // No banner anywhere (the shipped list is empty).
            Assert.Null(repository.BannersForType(BannerType.DEAD));
            Assert.Null(new BannerProvider().NextBanner);

            var predefined = new Banner { Id = 1, BannerType = BannerType.DEAD };
            typeof(BannerRepository).GetField("predefinedBanners", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(repository, new[] { predefined });
            Assert.Same(predefined, repository.BannersForType(BannerType.DEAD).Single());

            Db.UpdateBanners(new[]
            {
                new Banner { Id = 5, Image = new Multimedia { MultimediaId = 50, MultimediaName = "b5.png" } },
                new Banner { Id = 6, Image = new Multimedia { MultimediaId = 60, MultimediaName = "b6.png" } }
            });
            Assert.Equal(new[] { 5, 6 }, repository.BannersForType(BannerType.DEAD).Select(o => o.Id));

            // A service of the basket that keeps its own banner gets it; else one not shown yet.
            manager.CurrentItem.Service = SaveService(203, 1, 10, new Commission[0], Param(1, "BannerId", "6"), Param(2, "UseOwnBannersOnly", "True"));
            dictionary.Load();
            var provider = new BannerProvider();
            Assert.Equal(6, provider.NextBanner.Id);
            statistics.Verify(o => o.Add(StatisticTypes.Banner, 6, 0m));
            manager.Clear();
            Assert.Equal(5, provider.NextBanner.Id);
        }

        [Fact]
        public void TextsOfTheServiceComeBeforeTheGeneralOnesInTheChosenLanguage()
        {
            var currentService = 0;
            var session = new Mock<IClientServiceContext>();
            session.Setup(o => o.CurrentServiceID).Returns(() => currentService);
            Register<IClientServiceContext>(session.Object);
            Db.UpdateLanguages(new[]
            {
                new ServicePageLangParam { LangID = 1, LangDictID = 100, Value = "[Tag:pay][Text:Оплата]" },
                new ServicePageLangParam { LangID = 3, LangDictID = 100, Value = "Pay" }
            }.ToList());
            var info = NewService(301, 1, 10, new Commission[0]);
            info.Service.Language = new[] { new ServicePageLangParam { LangID = 1, LangDictID = 100, LangServID = 301, Value = "Оплатити послугу" } }.ToList();
            Db.UpdateServicesInfo(info, "hash");

            var languages = new LanguageContext();
            var uiCulture = Thread.CurrentThread.CurrentUICulture;
            var language = languages.Setting.UISettings.Language;
            languages.Setting.UISettings.Language = "uk-UA";
            string changed = null;
            languages.PropertyChanged += (s, e) => changed = e.PropertyName;
            try
            {
                languages.RegisterDictionary(CultureInfo.GetCultureInfo("uk-UA"));
                languages.RegisterDictionary(CultureInfo.GetCultureInfo("en-US"));
                languages.LoadLanguage();

                Assert.Equal("uk-UA", languages.Culture.Name);
                Assert.Equal("Оплата", languages.Translate(100));
                Assert.Equal("pay", languages.Translate(100, "Tag", null));
                currentService = 301;
                Assert.Equal("Оплатити послугу", languages.Translate("100"));
                Assert.Null(languages.Translate("pay"));
                Assert.Equal("UID = 101", languages.Translate(101));
                Assert.True(languages.HasUid(100));

                Assert.True(languages.ChangeLanguage("en-US"));
                Assert.Equal("Culture", changed);
                Assert.Equal("Pay", languages.Translate(100));
                Assert.Equal("Оплатити послугу", languages.Translate(100, "uk-UA"));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = uiCulture;
                languages.Setting.UISettings.Language = language;
                languages.ClearCache();
                languages.UnregisterDictionary(CultureInfo.GetCultureInfo("uk-UA"));
                languages.UnregisterDictionary(CultureInfo.GetCultureInfo("en-US"));
            }
        }
    }
}
