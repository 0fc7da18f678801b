/*
 * Runs a background thread that uploads unsent kiosk records to the server through the events
 * service every 10 seconds and marks them as sent in the local database. Initialize starts the
 * thread, and Uninitialize signals the ManualResetEvent and waits for the thread to finish. Each
 * upload step runs through ExecuteAction, which skips it while there is no connection or before
 * nextConnectDate, and moves nextConnectDate forward after a failure. Because records are marked
 * only after the server call returns, a failed upload leaves them unmarked, and they are picked up
 * again on a later pass. Dependencies are resolved from DependencyManager on first use.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Interfaces;
using Interfaces.DB;
using Interfaces.Modules;
using log4net;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Archiver;
using Garvifen.Common.BusinessObjects.Enums;
using Utilities;
using Utilities.ExtensionHelpers;

namespace EventsSender
{
    /// <summary>
    /// Модуль отправки событий.
    /// </summary>
    internal class EventsSender : IEventsSender, IInitializable, IDisposable
    {
        #region Поля
        
        private static readonly ILog log = LogManager.GetLogger("EventsSender");
        private bool isInitialized;
        private Thread senderThread;
        /// <summary>
        /// Signalled only by Uninitialize; the loop waits on it both as its 10-second pause and as
        /// its stop signal.
        /// </summary>
        private ManualResetEvent senderEvent;
        private IConnectionManager connectionManager;
        /// <summary>
        /// Gives the random delay between traffic reports; it is used only on the sender thread.
        /// </summary>
        private readonly Random randomGenerator = new Random();
        private IDBKioskEventManager eventManager;
        private IDBSettingsConfig settingsDbConfigManager;
        /// <summary>
        /// Earliest time at which ExecuteAction will run an upload again; it is read and written
        /// only on the sender thread.
        /// </summary>
        private DateTime nextConnectDate;

        #endregion

        #region Свойства

        /// <summary>
        /// Менеджер соединений
        /// </summary>
        public IConnectionManager ConnectionManager
        {
            get { return connectionManager ?? (connectionManager = DependencyManager.Resolve<IConnectionManager>()); }
        }

        #endregion

        #region Методы

        #region IInitializable

        /// <summary>
        /// Инициализация
        /// </summary>
        public void Initialize()
        {
            log.Info("Инициализация модуля...");
            // Calling Initialize again stops the running loop first, so two sender threads never
            // run at once.
            if (isInitialized)
            {
                log.Info("Модуль уже был проинициализирован");
                Uninitialize();
            }

            try
            {
                senderEvent = new ManualResetEvent(false);
                senderThread = new Thread(EventsSenderThread) { Name = "EventsSender" };
                senderThread.SetApartmentState(ApartmentState.STA);
                senderThread.Start();
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }

            // Set even when starting the thread threw, so a later Uninitialize still signals and
            // closes the event.
            isInitialized = true;
            log.Info("Инициализация модуля выполнена");
        }

        /// <summary>
        /// Завершение работы
        /// </summary>
        public void Uninitialize()
        {
            log.Info("Деинициализация модуля...");
            try
            {
                if (isInitialized)
                {
                    // Setting the event makes the WaitOne in the loop return true, so the loop
                    // ends after its current pass. The traffic delay also waits on this event, so
                    // Join does not wait through the delays of pending reports.
                    senderEvent.Set();
                    if (senderThread != null && senderThread.IsAlive)
                    {
                        senderThread.Join();
                    }

                    // Closed only after Join, so the thread never waits on a closed handle.
                    senderEvent.Close();
                    isInitialized = false;
                    log.Info("Деинициализация модуля выполнена");
                }
                else
                {
                    log.Info("Модуль еще не был проинициализирован");
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Признак проинициализированости модуля
        /// </summary>
        public bool IsInitialized
        {
            get { return isInitialized; }
        }

        #endregion
        
        #region IDisposable

        /// <summary>
        /// Освобождение ресурсов
        /// </summary>
        public void Dispose()
        {
            // A second call finds isInitialized false and only logs.
            Uninitialize();
        }

        #endregion

        #region IEventsSender

        protected IDBKioskEventManager EventManager
        {
            get { return eventManager ?? (eventManager = DependencyManager.Resolve<IDBKioskEventManager>()); }
        }

        /// <summary>
        /// Контроллер работы с БД о конфигурации терминала
        /// </summary>
        protected IDBSettingsConfig SettingsDbConfigManager
        {
            get
            {
                return settingsDbConfigManager ?? (settingsDbConfigManager = DependencyManager.Resolve<IDBSettingsConfig>());
            }
        }

        private void EventsSenderThread()
        {
            // Starts at the current time, so the first pass uploads at once.
            nextConnectDate = DateTime.Now;

            do
            {
                // The steps run in this fixed order. A failure in one step moves nextConnectDate
                // forward, so the remaining steps of that pass are skipped.
                ExecuteAction(SendEvents);
                ExecuteAction(SendKioskDevices);
                ExecuteAction(SendKioskTraffic);
                ExecuteAction(SendKioskSurvey);
                ExecuteAction(SendKioskStatistic);
                ExecuteAction(SendKioskLocks);
                ExecuteAction(SendConnectionSettings);

            } while (!senderEvent.WaitOne(TimeSpan.FromSeconds(10)));
        }

        private void SendKioskLocks()
        {
            var locks = EventManager.NotClosedKioskLocks;
            if (locks != null
                && locks.Count > 0)
            {
                log.Info("Отправка незакрытых блокировок на сервер...");

                // All open locks go to the server in one call. They are marked one by one only
                // after that call returns without throwing.
                using (var service = ConnectionManager.EventsService)
                {
                    service.NotClosedKioskLocks(locks.ToList());
                    log.Info("Отправка незакрытых блокировок на сервер успешно завершена.");
                }

                foreach (var kioskLosk in locks)
                {
                    EventManager.MarkKioskLockAsSent(kioskLosk.kioskLockId);
                }
            }
        }

        private void SendKioskStatistic()
        {
            var statistics = EventManager.StatisticsToSend;
            if (statistics != null && statistics.Count > 0)
            {
                log.Info("Отправка статистики...");

                using (var service = ConnectionManager.EventsService)
                {
                    service.NewTerminalStatistics(statistics);
                    // Marked inside the using block, right after the send; if the send throws,
                    // nothing is marked.
                    EventManager.MarkStatisticsAsSend(statistics);
                    log.Info("Информация о статистике успешно отправлена на сервер");
                }
            }
        }

        /// <summary>
        /// Отправка голосов опросов на сервер
        /// </summary>
        private void SendKioskSurvey()
        {
            var votes = EventManager.SurveyVotes;
            if (!votes.IsEmpty())
            {
                log.InfoFormat("Отправка голосов {0} шт", votes.Count);

                using (var service = ConnectionManager.EventsService)
                {
                    service.SaveVotingStatistic(votes);
                }

                // Marked only after the service call has returned, so a failed send leaves the
                // votes to be sent on a later pass.
                EventManager.MarkSurveyVotesAsSend(votes);
                log.InfoFormat("Обьем трафика после завершения операции: {0}", ConnectionManager.CurrentInterfaceTrafficUsage);
            }
        }

        /// <summary>
        /// Отправка информации об объеме трафика за минуту на сервер
        /// </summary>
        private void SendKioskTraffic()
        {
            KioskTraffic trafficReport;
            do
            {
                // Asks for a traffic record for a period older than 61 minutes before now in UTC.
                // Each pass of the loop sends and marks one record, and the loop ends when the
                // manager returns null.
                trafficReport = EventManager.GetTrafficToSend(DateTime.UtcNow.AddMinutes(-61)); //предыдущий час + 1 минута

                if (trafficReport != null)
                {
                    /*При наличии большого числа неотправленных данных периодически растет объем трафика, поэтому
                     * рассылаем данные не наращетевого сервера с какой-то периодиксотью*/
                    if (senderEvent.WaitOne(TimeSpan.FromSeconds(randomGenerator.Next(1, 120))))
                    {
                        return;
                    }

                    log.InfoFormat("Отправка объема трафика за период {0} ({1} байт)...  Обьем трафика до начала операции: {2}", trafficReport.Period,
                     trafficReport.Value, ConnectionManager.CurrentInterfaceTrafficUsage);

                    using (var service = ConnectionManager.EventsService)
                    {
                        service.NewKioskTraffic(trafficReport);
                        log.InfoFormat("Информация о трафике за период {0} успешно отправлена на сервер. Обьем трафика после завершения операции: {1}", trafficReport.Period,
                            ConnectionManager.CurrentInterfaceTrafficUsage);
                    }

                    EventManager.MarkTrafficAsSent(trafficReport.KioskTrafficID);
                }
            } while (trafficReport != null);
        }

        /// <summary>
        /// Отправка информации об устройствах терминала на сервер
        /// </summary>
        private void SendKioskDevices()
        {
            KioskDevices devices;
            do
            {
                // Read again on every pass of the loop; each read gives one device record, and
                // null ends the loop.
                devices = EventManager.KioskDevices;

                if (devices != null)
                {
                    log.InfoFormat("Отправка информации о новом устройстве ({0}) на сервер... Обьем трафика до начала операции: {1}", devices.DeviceModel,
                     ConnectionManager.CurrentInterfaceTrafficUsage);

                    using (var service = ConnectionManager.EventsService)
                    {
                        service.KioskDevicesChanged(devices);
                        log.InfoFormat("Информация о новом устройстве ({0}) успешно отправлена на сервер. Обьем трафика после завершения операции: {1}", devices.DeviceModel,
                            ConnectionManager.CurrentInterfaceTrafficUsage);
                    }

                    EventManager.MarkKioskDeviceAsSent(devices.KioskDeviceID);
                }
            } while (devices != null);
        }

        /// <summary>
        /// Отправка информации о событиях на сервер
        /// </summary>
        private void SendEvents()
        {
            var events = EventManager.EventLogs;
            if (events != null && events.Count > 0)
            {
                // Builds two comma-separated lists. EventIDs are for the log text, and EventLogIDs
                // are for marking: records with EventLogID 7 and 9 give "7, 9".
                string eventList = string.Empty;
                string taskList = string.Empty;
                foreach (var eventLog in events)
                {
                    eventList += (string.IsNullOrEmpty(eventList) ? string.Empty : ", ") + eventLog.EventID;
                    taskList += (string.IsNullOrEmpty(taskList) ? string.Empty : ", ") + eventLog.EventLogID;
                }

                log.InfoFormat("Отправка событий ({0}) на сервер...  Обьем трафика до начала операции: {1}", eventList,
                    ConnectionManager.CurrentInterfaceTrafficUsage);

                using (var service = ConnectionManager.EventsService)
                {
                    // The whole list is archived by ArchiverSerializer and sent in a single call.
                    service.NewEventLogsZip(ArchiverSerializer.ArchiveObject(events));

                    log.InfoFormat("События ({0}) успешно отправлены на сервер. Обьем трафика после завершения операции: {1}", eventList,
                        ConnectionManager.CurrentInterfaceTrafficUsage);
                }

                // Receives the same comma-joined EventLogID string built above.
                EventManager.MarkEventLogsAsSent(taskList);
            }
        }

        /// <summary>
        /// Отправка информации о конфигурации терминала на сервер
        /// </summary>
        private void SendConnectionSettings()
        {
            var configSettings = SettingsDbConfigManager.GetSettingsConfig;
            if (configSettings != null && configSettings.Count > 0)
            {
                log.InfoFormat("Отправка информации о конфигурации терминала на сервер...  Обьем трафика до начала операции: {0}",
                    ConnectionManager.CurrentInterfaceTrafficUsage);

                using (var service = ConnectionManager.EventsService)
                {
                    foreach (var setting in configSettings)
                    {
                        // The same timestamp is sent to the server and passed to
                        // MarkConfigSettingsAsSent, so the local mark and the server record match.
                        setting.SentDate = DateTime.Now; /*время отправки*/

                        // Each setting has its own try block, so one failed setting does not stop
                        // the others and stays unmarked. These failures do not move
                        // nextConnectDate.
                        try
                        {
                            service.SaveConfigConnectionHistory(setting);
                            SettingsDbConfigManager.MarkConfigSettingsAsSent(setting.KioskConfigId, setting.SentDate);
                        }
                        catch (Exception ex)
                        {
                            log.ErrorFormat(ex.Message);
                        }
                    }

                    // Logged after the loop even if some settings failed.
                    log.InfoFormat("Информация успешно отправлена на сервер. Обьем трафика после завершения операции: {0}", ConnectionManager.CurrentInterfaceTrafficUsage);
                }
            }
        }

        /// <summary>
        /// Выполнение переданного действия
        /// </summary>
        /// <param name="action">Переданное действие</param>
        private void ExecuteAction(Action action)
        {
            // When offline, or before nextConnectDate, the action is skipped without any logging
            // and tried again on the next pass.
            if (ConnectionManager.IsConnected && nextConnectDate <= DateTime.Now)
            {
                try
                {
                    action();
                }
                catch (FaultException<Garvifen.TerminalServer.EventsService.EventsServiceException> fex)
                {
                    log.Error(fex.Detail.Message);
                    nextConnectDate = DateTime.Now.AddMinutes(1);
                }
                catch (CommunicationException cex)
                {
                    log.Info("Отправка данных неуспешна, повтор через 10 секунд", cex.InnerException);
                    nextConnectDate = DateTime.Now.AddSeconds(10);
                }
                catch (Exception ex)
                {
                    log.Error(ex.Message);
                    nextConnectDate = DateTime.Now.AddMinutes(1);
                }
            }
        }

        /// <summary>
        /// Приоритет инициализации.
        /// </summary>
        public InitializePriority InitPriority
        {
            // Returns the fixed priority that places this module among the others when modules are
            // initialized.
            get { return InitializePriority.EventsSender; }
        }

        #endregion

        #endregion
    }
}
