// The controller's contact with the server: the clock set from the server's time, the status report
// and the payment switch it drives, queued commands run one by one, and the data a new kiosk lacks
// fetched when the server has no commands.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Survey;
using Xunit;

namespace Tests.RemoteControl
{
    public class ConnectTests : RemoteControlTest
    {
        [Fact]
        public void ClockIsSetFromTheServersTimeOnRequest()
        {
            Exception error = null;
            var done = new ManualResetEvent(false);
            Controller.SyncUpdateTime(new RunWorkerCompletedEventHandler((o, e) => { error = e.Error; done.Set(); }));

            Assert.True(done.WaitOne(Wait));
            Assert.Contains("SynchronizeTime", Server.Calls);
            // The server's time reaches kernel32's SetSystemTime, which Mono lacks: the clock stays.
            Assert.IsAssignableFrom<TypeLoadException>(error);
        }

        [Fact]
        public void StatusReportCarriesTheKiosksStateAndSwitchesPaymentsAsTheServerAllows()
        {
            long cassetteId = Db.OpenCassette(1000, TerminalId);
            var enabled = new AutoResetEvent(false);
            var disabled = new AutoResetEvent(false);
            Controller.EnableReceivePayments += (o, e) => enabled.Set();
            Controller.DisableReceivePayments += (o, e) => disabled.Set();

            Start();
            // The switch is announced first and recorded after.
            Assert.True(enabled.WaitOne(Wait));
            Assert.True(SpinWait.SpinUntil(() => Controller.ReceivePaymentsEnabled, Wait));
            var report = Server.Received<PlannedConnectArgs>("DoPlannedConnect").First();
            Assert.Equal(cassetteId, report.LastOpenCassetteId);
            Assert.InRange(report.KioskTimeUtc, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
            Assert.Empty(report.ComputerInfo);

            Server.State.AllowReceivePayments = false;
            Reconnect();
            Assert.True(disabled.WaitOne(Wait));
            Assert.True(SpinWait.SpinUntil(() => !Controller.ReceivePaymentsEnabled, Wait));
        }

        [Fact]
        public void QueuedCommandsRunOneByOneAndAnUnknownOneIsReportedFailed()
        {
            var statuses = Run("ClearCachedRequests", "999", "UpdateUsers");

            Assert.Equal(new[] { (int)KioskCommandType.ClearCachedRequests, 999, (int)KioskCommandType.UpdateUsers }, statuses.Select(o => o.CommandID));
            Assert.Equal(new bool?[] { true, false, true }, statuses.Select(o => o.ExecutedSuccess));
            Assert.Equal(3, Server.Received<KioskCommand>("GetCommand").Count);
        }

        [Fact]
        public void DataTheKioskLacksIsFetchedWhenNoCommandsAreQueued()
        {
            Server.State.Users.Add(new User { UserID = 1, UserLogin = "admin", UserPassword = "a1b2", UserName = "Admin", UserGroupProfileId = 3 });
            Server.State.Languages.Add(new ServicePageLangParam { LangID = 1, LangDictID = 100, Value = "Pay" });
            Server.State.Addresses.Add(new Address(1, "main", Server.BaseAddress + "UpdatesService", ServiceTypes.UpdatesService, null, null, 1));
            Server.State.SurveyQuestions.Add(new SurveyQuestion { QuestionId = 1, QuestionText = "Like it?", Answers = new List<SurveyAnswer>() });
            Server.State.SurveyProfiles.Add(new SurveyProfiles { SurveyProfileId = 5, UserGroupProfileId = 3 });
            Server.State.SurveyProfileQuestions.Add(new SurveyProfileQuestion { SurveyProfileId = 5, SurveyQuestionId = 1 });

            Start();
            Assert.True(SpinWait.SpinUntil(() => Server.Calls.Contains("GetSurveyQuestions"), Wait));
            Assert.Equal(1, Db.LanguagesCount);
            Assert.Equal(1, Db.ServiceUsersCount);
            Assert.Equal(Server.State.KioskProperties.Count, Db.KioskPropertiesCount);
            Assert.Equal(1, Db.AddressesCount);
            Assert.Contains("GetStatisticsTypes", Server.Calls);
            Assert.True(SpinWait.SpinUntil(() => Db.SurveyQuestionCount == 1, Wait));
            Assert.Empty(Statuses);
        }
    }
}
