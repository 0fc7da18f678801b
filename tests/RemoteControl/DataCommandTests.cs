// The commands that replace what the kiosk keeps from the server: its services (by hash, with
// their media), its properties and lists, the map and the banners.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Map;
using Garvifen.Common.BusinessObjects.NonCashPayments;
using Garvifen.Common.BusinessObjects.Survey;
using Interfaces.DB.Enums;
using Xunit;

namespace Tests.RemoteControl
{
    public class DataCommandTests : RemoteControlTest
    {
        [Fact]
        public void ServicesAreComparedByHashDroppedOnesDeletedAndChangedOnesFetchedWithTheirMedia()
        {
            var media = Media(50, "logo");
            Server.State.Services.Add(NewService(21, 1, 100, new Commission[0], new ServicePageParam { PageParamId = 9, PageParamType = 3, PageParamName = "Logo", NumberValue = 50, Multimedia = media }));
            Server.State.Services.Add(NewService(22, 1, 100, new Commission[0]));
            Db.UpdateServicesInfo(NewService(20, 1, 100, new Commission[0]), "old");
            Db.UpdateServicesInfo(NewService(21, 1, 100, new Commission[0]), "old");

            var status = Run("UpdateServices").Single();

            Assert.True(status.ExecutedSuccess);
            Assert.Equal(Server.GetServicesInfoHash().ToDictionary(o => o.ServiceId, o => o.ServiceHash), Db.ExistingServices);
            Assert.True(media.IsMD5Valid);
            Assert.Empty(Db.NotValidServicesList);
            Assert.Contains("Загружено 1 файлов", status.ErrorMessage);
        }

        [Fact]
        public void PropertiesAndListsAreReplacedAndLanguagesComeInPages()
        {
            Server.State.KioskProperties["PingFrequency"] = "30";
            Server.State.Users.Add(new User { UserID = 1, UserLogin = "admin", UserPassword = "a1b2", UserName = "Admin", UserGroupProfileId = 3 });
            Server.State.PlayList.Add("film.mp4");
            Server.State.Addresses.Add(new Address(1, "main", Server.BaseAddress + "UpdatesService", ServiceTypes.UpdatesService, null, null, 1));
            Server.State.StatisticsTypes.Add(new StatisticType { StatisticTypeID = 1, StatisticTypeName = "Pages", GroupPeriodType = (int)StatisticGroupPeriodType.Minute });
            Server.State.Languages.AddRange(Enumerable.Range(1, 501).Select(i => new ServicePageLangParam { LangID = 1, LangDictID = i, Value = "Text " + i }));
            Server.State.BillAcceptInfos.Add(new BillAcceptInfo { Denomination = 500, Allowed = true });
            Server.State.SurveyQuestions.Add(new SurveyQuestion { QuestionId = 1, QuestionText = "Like it?", Answers = new List<SurveyAnswer>() });
            Server.State.SurveyProfiles.Add(new SurveyProfiles { SurveyProfileId = 5, UserGroupProfileId = 3 });
            Server.State.SurveyProfileQuestions.Add(new SurveyProfileQuestion { SurveyProfileId = 5, SurveyQuestionId = 1 });
            var request = new InValidateArgs(0, 10, new StringDictionary { { "account", "42" } }, "check", "uk");
            Db.SaveCachedRequest(request, new OutValidateArgs { ValidateMessage = "ok", СacheKeyVars = "account", СacheExpirationDate = DateTime.Now.AddHours(1) });

            var statuses = Run("UpdateServerSettings", "UpdateUsers", "UpdatePlayList", "UpdateAddressTable", "UpdateStatistic", "UpdateLanguages", "UpdateBillAccepInfos", "UpdateSurvey", "ClearCachedRequests");

            Assert.All(statuses, o => Assert.True(o.ExecutedSuccess));
            Assert.Equal("30", Db.GetKioskProperty(KioskPropertyKeys.PingFrequency));
            Assert.Equal(1, Db.ServiceUsersCount);
            Assert.Equal(new[] { "film.mp4" }, Db.PlayListFiles);
            Assert.Equal(Server.BaseAddress + "UpdatesService", Db.GetAddressesList(ServiceTypes.UpdatesService).Single().Uri.ToString());
            Assert.Contains("1", statuses[4].ErrorMessage);
            Assert.Equal(501, Db.LanguagesCount);
            Assert.Equal(new[] { 0, 500, 501 }, Server.Received<int>("GetLanguagesBatchZip"));
            Assert.Contains("1", statuses[6].ErrorMessage);
            Assert.Equal(1, Db.SurveyQuestionCount);
            Assert.Null(Db.GetCachedRequest(request));

            // With no properties and no survey on the server, both commands still report.
            Server.State.KioskProperties = null;
            Server.State.SurveyProfileQuestions.Clear();
            statuses = Run("UpdateServerSettings", "UpdateSurvey");
            Assert.Equal("Свойства терминала не получены с сервера", statuses[0].ErrorMessage);
            Assert.Equal("30", Db.GetKioskProperty(KioskPropertyKeys.PingFrequency));
            Assert.Equal(0, Db.SurveyQuestionCount);
        }

        [Fact]
        public void MapAndBannersAreStoredAndTheirImagesFetched()
        {
            var map = Media(51, "map");
            var banner = Media(52, "banner");
            Server.State.Map = new KioskMap { Locations = new List<MapLocation>(), Image = map };
            Server.State.Banners.Add(new Banner { Id = 1, Image = banner });

            var statuses = Run("UpdateMap", "UpdateBanners");

            Assert.All(statuses, o => Assert.True(o.ExecutedSuccess));
            Assert.True(map.IsMD5Valid);
            Assert.Equal(map.MultimediaName, Db.MapData.Image.MultimediaName);
            Assert.True(banner.IsMD5Valid);
            Assert.Equal(1, Db.Banners.Single().Id);
            Assert.Contains("Успешно загружено 1 файлов", statuses[1].ErrorMessage);
        }
    }
}
