/*
 * The kiosk's client of the terminal server's events service: event logs, devices, traffic,
 * statistics, kiosk locks, survey votes and connection settings history.
 * Each call goes to the channel of the first address that accepted a connection.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Garvifen.Common.BusinessObjects;
using Garvifen.TerminalServer.EventsService;
using Network.ServiceClients.Base;

namespace Network.ServiceClients
{
    public class EventsServiceClient : MultiAddressTerminalDbClient<IEventsService>, IEventsService
    {
        public EventsServiceClient(string reserveUrl, X509Certificate2 certificate)
            : base(ServiceTypes.EventsService, new Uri(reserveUrl), certificate)
        {
        }

        public void NewEventLogEntry(EventLog eventLogEntry)
        {
            Client.NewEventLogEntry(eventLogEntry);
        }

        public void NewEventLogsZip(byte[] eventLogsZip)
        {
            Client.NewEventLogsZip(eventLogsZip);
        }

        public void KioskDevicesChanged(KioskDevices kioskDevices)
        {
            Client.KioskDevicesChanged(kioskDevices);
        }

        public void NewKioskTraffic(KioskTraffic kioskTraffic)
        {
            Client.NewKioskTraffic(kioskTraffic);
        }

        public void NewTerminalStatistics(List<KioskStatistics> kiosksStatistics)
        {
            Client.NewTerminalStatistics(kiosksStatistics);
        }

        public void NotClosedKioskLocks(List<KioskLosk> kiosksLosks)
        {
            Client.NotClosedKioskLocks(kiosksLosks);
        }

        public void SaveVotingStatistic(List<SurveyVoteData> voteData)
        {
            Client.SaveVotingStatistic(voteData);
        }

        public void SaveConfigConnectionHistory(ConnectionSettingsConfig settingsHistory)
        {
            Client.SaveConfigConnectionHistory(settingsHistory);
        }
    }
}
