// The events sender as the program starts it, sending what the kiosk recorded in its database to
// the stand-in terminal server and marking it sent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Survey;
using Interfaces.DB.Enums;
using Interfaces.Device;
using Interfaces.Event;
using Tests.PaymentsSender;
using Xunit;
using Sender = EventsSender.EventsSender;

namespace Tests.EventsSender
{
    public class EventsSenderTests : TerminalTest
    {
        private readonly Sender sender = new Sender();

        public override void Dispose()
        {
            sender.Uninitialize();
            base.Dispose();
        }

        /// <summary>
        /// Picks the shortest of the random pauses the sender takes before each traffic record.
        /// </summary>
        private sealed class ShortestPause : Random
        {
            public override int Next(int minValue, int maxValue)
            {
                return minValue;
            }
        }

        [Fact]
        public void KioskRecordsAreDeliveredAndMarkedSent()
        {
            Db.AddToEventLog(EventSource.Validator, EventCode.ValidatorBusy, "x");
            Db.AddToKioskDevices(DeviceType.Validator, "CashCode", "S1", null);
            Db.UpdateTrafficByPeriod(DateTime.UtcNow.Date.AddDays(-1), 3000);
            Db.SaveSurveyVote(new SurveyVoteData { SurveyAnswerGuid = "session", SurveyQuestionId = 1, SurveyAnswerId = 11, UserId = 4 });
            Db.UpdateStatisticsTypes(new List<StatisticType> { new StatisticType { StatisticTypeID = 3, StatisticTypeName = "Rejected", GroupPeriodType = (int)StatisticGroupPeriodType.Hour } });
            Db.InsertKioskStatistic(new KioskStatistics { StatisticTypeID = 3, StatisticObjectID = 100, AccountingDate = DateTime.Now.Date, StatisticValue = 1.5m, StatisticCount = 1, NeedToSend = true });
            var lockId = DispatcherCommon.GetUniqueId(TerminalId, true);
            Db.InsertKioskLock(lockId, 10);
            Db.CloseAllKioskLocks();
            Db.AddToKioskConfigSettings(KioskConfigParameters.ComPort, "COM3");
            typeof(Sender).GetField("randomGenerator", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(sender, new ShortestPause());
            Connect();
            sender.Initialize();

            WaitForCalls("SaveConfigConnectionHistory");
            Assert.Contains(Server.Received<List<EventLog>>("NewEventLogsZip").Single(), o => o.EventID == (int)EventCode.ValidatorBusy);
            Assert.Equal("S1", Server.Received<KioskDevices>("KioskDevicesChanged").Single().DeviceSerial);
            Assert.Equal(3000, Server.Received<KioskTraffic>("NewKioskTraffic").Single().Value);
            Assert.Equal(11, Server.Received<List<SurveyVoteData>>("SaveVotingStatistic").Single().Single().SurveyAnswerId);
            Assert.Equal(1.5m, Server.Received<List<KioskStatistics>>("NewTerminalStatistics").Single().Single().StatisticValue);
            Assert.Equal(lockId, Server.Received<List<KioskLosk>>("NotClosedKioskLocks").Single().Single().kioskLockId);
            Assert.Equal("COM3", Server.Received<ConnectionSettingsConfig>("SaveConfigConnectionHistory").Single().SettingValue);

            Assert.True(SpinWait.SpinUntil(() => !Db.GetSettingsConfig.Any(), Wait));
            Assert.Empty(Db.EventLogs);
            Assert.Null(Db.KioskDevices);
            Assert.Null(Db.GetTrafficToSend(DateTime.UtcNow));
            Assert.Empty(Db.SurveyVotes);
            Assert.Empty(Db.StatisticsToSend);
            Assert.Empty(Db.NotClosedKioskLocks);
        }
    }
}
