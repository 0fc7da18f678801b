// The kiosk's other records: what the server sends down (surveys, users, properties, statistic
// types, addresses, banners, boards) and what the events sender sends up (votes, configuration
// history, statistics, traffic, devices, events, kiosk locks), the service-menu login lock and the
// validation cache.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Archiver;
using Garvifen.Common.BusinessObjects.Map;
using Garvifen.Common.BusinessObjects.NonCashPayments;
using Garvifen.Common.BusinessObjects.Survey;
using Interfaces.DB.Enums;
using Interfaces.Device;
using Interfaces.Event;
using Xunit;

namespace Tests.Database
{
    public class KioskRecordsTests : DatabaseTest
    {
        [Fact]
        public void SurveysAskEntryQuestionsAndVotesWaitUntilSent()
        {
            var first = new SurveyQuestion { QuestionId = 1, QuestionText = "Like it?", Answers = new List<SurveyAnswer> { new SurveyAnswer { AnswerID = 11, AnswerText = "Yes", SortOrder = 1, NextQuestionId = 2 } } };
            var second = new SurveyQuestion { QuestionId = 2, QuestionText = "Why?", Answers = new List<SurveyAnswer>() };
            Db.UpdateSurveyProfile(new[] { new SurveyProfiles { SurveyProfileId = 5, UserGroupProfileId = 3, IsOnlySurvey = true } },
                new[] { first, second }, new[] { new SurveyProfileQuestion { SurveyProfileId = 5, SurveyQuestionId = 1 }, new SurveyProfileQuestion { SurveyProfileId = 5, SurveyQuestionId = 2 } });

            Assert.Equal(2, Db.SurveyQuestionCount);
            Assert.Equal(1, Db.GetQuestionsCount(3));
            Assert.True(Db.IsOnlySurvey(3));
            Assert.Equal(new[] { 1, 2 }, Db.GetSurveyQuestions(3).Select(q => q.QuestionId));
            Assert.Equal(2, Db.GetSurveyQuestion(1).Answers.Single().NextQuestionId);
            Assert.Equal("Like it?", Db.RandomSurveyQuestion("session", 3).QuestionText);

            Db.SaveSurveyVote(new SurveyVoteData { SurveyAnswerGuid = "session", SurveyQuestionId = 1, SurveyAnswerId = 11, UserId = 4 });
            Assert.Null(Db.RandomSurveyQuestion("session", 3));
            Assert.Equal(1, Db.GetQuestionNumber("session"));
            var votes = Db.SurveyVotes;
            Assert.Equal(11, votes.Single().SurveyAnswerId);
            Db.MarkSurveyVotesAsSend(votes);
            Assert.Empty(Db.SurveyVotes);
            Assert.Equal(1, Db.RemoveSurveyVotes(DateTime.Now.AddDays(1)));
        }

        [Fact]
        public void ServiceMenuUsersLogInAndFailedLoginsLockTheMenu()
        {
            Db.UpdateUsers(new List<User> { new User { UserID = 1, UserLogin = "admin", UserPassword = "a1b2", UserName = "Admin", UserGroupProfileId = 3 } });
            Assert.Equal(1, Db.ServiceUsersCount);
            Assert.Equal("Admin", Db.GetUser("admin", "A1B2").UserName);
            Assert.Null(Db.GetUser("admin", "wrong"));

            var before = DateTime.Now.AddMinutes(-1);
            Db.SaveAttempt("admin");
            Db.SaveAttempt("admin");
            Assert.Equal(2, Db.GetFailedAttempts(before));
            Assert.Null(Db.GetLastLocker());
            Db.CreateLock(2);
            var locker = Db.GetLastLocker();
            Assert.Equal(2, locker.LockNumber);
            Assert.True(locker.IsActive);
            Db.CreateUnlock(15);
            Assert.Equal(15, Db.GetLastUnlocker().DurationInMinutes);
            Assert.True(Math.Abs((Db.GetLastUnlocker().TimeOccurred - DateTime.Now).TotalMinutes) < 1);
        }

        [Fact]
        public void KioskPropertiesMapAndConfigurationHistoryAreKept()
        {
            Db.UpdateKioskProperties(new Dictionary<string, string> { { "CheckHeader", "Kiosk 7" }, { "Encashmentor", "2" }, { "WorkWithOutCassette", "True" } });
            Assert.Equal(3, Db.KioskPropertiesCount);
            Assert.Equal("Kiosk 7", Db.GetKioskProperty(KioskPropertyKeys.CheckHeader));
            Assert.Equal(Collector.Encashmentor, Db.GetKioskCollector());
            Assert.True(Db.CanBeEncashedWithoutCassette);
            Assert.True(Db.UpdateKioskProperty("CheckHeader", "Kiosk 8"));
            Assert.Equal("Kiosk 8", Db.GetKioskProperty("CheckHeader"));
            Assert.True(Db.HasKey("CheckHeader"));
            Assert.True(Db.UpdateKioskProperty("CheckHeader", ""));
            Assert.True(Db.UpdateKioskProperty("CheckHeader", "Kiosk 9"));
            Assert.Equal("Kiosk 9", Db.GetKioskProperty("CheckHeader"));

            Db.SetMapData(ArchiverSerializer.ArchiveObject(new KioskMap { Image = new Multimedia { MultimediaName = "map.png" } }));
            Assert.Equal("map.png", Db.MapData.Image.MultimediaName);

            Assert.Null(Db.GetConfigValue(KioskConfigParameters.ComPort));
            Db.AddToKioskConfigSettings(KioskConfigParameters.ComPort, "COM1");
            Db.AddToKioskConfigSettings(KioskConfigParameters.ComPort, "COM3", 4);
            Assert.Equal("COM3", Db.GetConfigValue(KioskConfigParameters.ComPort));
            var changes = Db.GetSettingsConfig;
            Assert.Equal(new[] { "COM1", "COM3" }, changes.Select(c => c.SettingValue));
            Assert.Equal(4, changes[1].UserId);
            Assert.Equal((int)KioskConfigParameters.ComPort, changes[1].ParameterId);
            Db.MarkConfigSettingsAsSent(changes[0].KioskConfigId, DateTime.Now);
            Assert.Equal("COM3", Db.GetSettingsConfig.Single().SettingValue);
        }

        [Fact]
        public void StatisticsCountEventsPerTypeObjectAndPeriod()
        {
            Db.UpdateStatisticsTypes(new List<StatisticType> { new StatisticType { StatisticTypeID = 3, StatisticTypeName = "Rejected", GroupPeriodType = (int)StatisticGroupPeriodType.Hour } });
            Assert.Null(Db.GetStatisticType(new StatisticEventArgs(9, 1, 0)));
            var type = Db.GetStatisticType(new StatisticEventArgs(3, 100, 1));
            Assert.Equal((int)StatisticGroupPeriodType.Hour, type.GroupPeriodType);

            var hour = new DateTime(2024, 5, 1, 10, 0, 0);
            Assert.Null(Db.GetKioskStatistic(3, 100, hour));
            Db.InsertKioskStatistic(new KioskStatistics { StatisticTypeID = 3, StatisticObjectID = 100, AccountingDate = hour, StatisticValue = 1.5m, StatisticCount = 1, NeedToSend = true });
            var row = Db.GetKioskStatistic(3, 100, hour);
            Db.MarkStatisticsAsSend(Db.StatisticsToSend);
            Assert.Empty(Db.StatisticsToSend);

            Db.UpdateKioskStatistic(row.KioskStatisticID, 2);
            var sent = Db.StatisticsToSend.Single();
            Assert.Equal(2, sent.StatisticCount);
            Assert.Equal(3.5m, sent.StatisticValue);
            Assert.Equal(hour, sent.AccountingDate);
            Assert.Null(Db.GetKioskStatistic(3, 101, hour));
        }

        [Fact]
        public void TrafficDevicesEventsAndKioskLocksAreSentOnce()
        {
            var period = new DateTime(2024, 5, 1);
            Db.UpdateTrafficByPeriod(period, 1000);
            Db.UpdateTrafficByPeriod(period, 3000);
            Assert.Equal(3000, Db.GetTrafficByPeriod(period));
            var traffic = Db.GetTrafficToSend(period.AddDays(1));
            Assert.Equal(3000, traffic.Value);
            Db.MarkTrafficAsSent(traffic.KioskTrafficID);
            Assert.Null(Db.GetTrafficToSend(period.AddDays(1)));
            Db.DeleteTraffic(traffic.KioskTrafficID);
            Assert.Equal(0, Db.GetTrafficByPeriod(period));

            Db.AddToKioskDevices(DeviceType.Validator, "CashCode", "S1", null);
            Db.AddToKioskDevices(DeviceType.Validator, "CashCode", "S1", null);
            var device = Db.KioskDevices;
            Assert.Equal("S1", device.DeviceSerial);
            Db.MarkKioskDeviceAsSent(device.KioskDeviceID);
            Assert.Null(Db.KioskDevices);

            Db.MarkEventLogsAsSent(string.Join(",", Db.EventLogs.Select(e => e.EventLogID)));
            Db.AddToEventLog(EventSource.Validator, EventCode.ValidatorBusy, "x");
            Db.AddToEventLog(EventSource.Validator, EventCode.ValidatorBusy, "x");
            Db.AddToEventLog(EventSource.Validator, EventCode.ValidatorOnline, null);
            Assert.Equal(new[] { (int)EventCode.ValidatorBusy, (int)EventCode.ValidatorOnline }, Db.EventLogs.Select(e => e.EventID));
            Db.MarkEventLogsAsSent(Db.EventLogs[0].EventLogID + ",1; DROP TABLE EVENT_LOG");
            Assert.Single(Db.EventLogs);

            var lockId = DispatcherCommon.GetUniqueId(7, true);
            Db.InsertKioskLock(lockId, 10);
            Assert.Empty(Db.NotClosedKioskLocks);
            Assert.Equal(1, Db.CloseAllKioskLocks());
            Assert.Equal(lockId, Db.NotClosedKioskLocks.Single().kioskLockId);
            Db.MarkKioskLockAsSent(lockId);
            Assert.Empty(Db.NotClosedKioskLocks);
        }

        [Fact]
        public void ValidationAnswersAreCachedPerKeyUntilTheyExpire()
        {
            var props = new StringDictionary { { "account", "42" } };
            var request = new InValidateArgs(0, 10, props, "check", "uk");
            var answer = new OutValidateArgs { ValidateMessage = "ok", СacheKeyVars = "account", СacheExpirationDate = DateTime.Now.AddHours(1) };
            Db.SaveCachedRequest(request, answer);
            Db.SaveCachedRequest(new InValidateArgs(0, 11, props, "check", "uk"), new OutValidateArgs { ValidateMessage = "old", СacheExpirationDate = DateTime.Now.AddHours(-1) });

            Assert.Equal("ok", Db.GetCachedRequest(request).ValidateMessage);
            Assert.Null(Db.GetCachedRequest(new InValidateArgs(0, 10, new StringDictionary { { "account", "43" } }, "check", "uk")));
            Assert.Null(Db.GetCachedRequest(new InValidateArgs(0, 11, props, "check", "uk")));
            Db.ClearCachedRequests();
            Assert.Null(Db.GetCachedRequest(request));
        }

        [Fact]
        public void ServerAddressesBannersAndBoardsAreReplacedAsAWhole()
        {
            Db.RefreshAddressesList(new List<Address>
            {
                new Address(5, "main", "http://127.0.0.1:1/", ServiceTypes.PaymentsService, false, null, 1),
                new Address(6, "reserve", "http://127.0.0.1:2/", ServiceTypes.PaymentsService, true, null, 2),
                new Address(7, "events", "http://127.0.0.1:3/", ServiceTypes.EventsService, null, null, 1)
            });
            Assert.Equal(3, Db.AddressesCount);
            Assert.Equal(new long[] { 6, 5 }, Db.GetAddressesList(ServiceTypes.PaymentsService).Select(a => a.Id));
            Db.UpdateServerAddressState(new Address(6, "reserve", "http://127.0.0.1:2/", ServiceTypes.PaymentsService, false, null, 2));
            Assert.Equal(new long[] { 5, 6 }, Db.GetAddressesList(ServiceTypes.PaymentsService).Select(a => a.Id));

            var image = new Multimedia { MultimediaId = 9, MultimediaName = "banner.png" };
            Db.UpdateBanners(new List<Banner> { new Banner { Id = 1, Image = image, ReferenceType = ReferenceTypes.Service, ReferenceObjectId = 10 } });
            Db.UpdateBanners(new List<Banner>());
            var banner = Db.Banners.Single();
            Assert.Equal(ReferenceTypes.Service, banner.ReferenceType);
            Assert.Equal("banner.png", banner.Image.MultimediaName);

            Db.UpdatePlayList(new List<string> { "a.mp4", "b.mp4" });
            Assert.Equal(2, Db.PlayListFilesCount);
            Assert.Equal(new[] { "a.mp4", "b.mp4" }, Db.PlayListFiles);
            Db.UpdateNews(new List<BigmirNews> { new BigmirNews { CategoryName = "City", NewsText = "Rain" } });
            Assert.Contains("Rain", Db.News.Single());
            Db.UpdateBigmirWeather(new List<BigmirWeather> { new BigmirWeather { Date = new DateTime(2024, 5, 1), CityName = "Kyiv", TempDay = 20 } });
            Assert.Equal(20, Db.BigmirWeather.Single().TempDay);
            Db.UpdateCurrencyRates(new List<BigmirCurrencyRate> { new BigmirCurrencyRate { Date = new DateTime(2024, 5, 1), CurrencyId = 840, CurrencyName = "USD dollar", CashBuy = 39.5m, Nbu = 39.7m } });
            Assert.Equal(39.5m, Db.CurrencyRates.Single().CashBuy);
        }
    }
}
