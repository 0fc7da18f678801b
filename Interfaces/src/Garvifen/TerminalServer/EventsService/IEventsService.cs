/*
 * WCF contract through which a kiosk reports to the server: log entries, device changes, traffic,
 * statistics, unclosed locks, survey votes and connection settings history. Every operation
 * returns void but is not marked IsOneWay, so the caller waits for the reply. Each operation
 * declares EventsServiceException as its typed fault, which clients receive as a FaultException of
 * that type.
 */
using System;
using Garvifen.Common.BusinessObjects;
using System.ServiceModel;
using System.Collections.Generic;


namespace Garvifen.TerminalServer.EventsService
{
    /// <summary>
    /// The Namespace fixes the contract's XML namespace, and clients built against it must use the
    /// same value.
    /// </summary>
    [ServiceContract(Namespace = "Garvifen.TerminalServer.EventsService")]
    public interface IEventsService: IDisposable
    {
        /// <summary>
        /// The explicit Name keeps the wire operation name fixed even if the C# method is renamed.
        /// </summary>
        [OperationContract(Name = "NewEventLogEntry")]
        [FaultContract(typeof(EventsServiceException))]
        void NewEventLogEntry(EventLog eventLogEntry);

        /// <summary>
        /// Takes the entries as an opaque byte array instead of EventLog objects, so its layout is
        /// not described by this contract.
        /// </summary>
        [OperationContract(Name = "NewEventLogsZip")]
        [FaultContract(typeof(EventsServiceException))]
        void NewEventLogsZip(byte[] eventLogsZip);

        [OperationContract(Name = "KioskDevicesChanged")]
        [FaultContract(typeof(EventsServiceException))]
        void KioskDevicesChanged(KioskDevices kioskDevices);

        [OperationContract(Name = "NewKioskTraffic")]
        [FaultContract(typeof(EventsServiceException))]
        void NewKioskTraffic(KioskTraffic kioskTraffic);

        [OperationContract(Name = "NewTerminalStatistics")]
        [FaultContract(typeof(EventsServiceException))]
        void NewTerminalStatistics(List<KioskStatistics> kiosksStatistics);

        [OperationContract(Name = "NotClosedKioskLocks")]
        [FaultContract(typeof(EventsServiceException))]
        void NotClosedKioskLocks(List<KioskLosk> kiosksLosks);

        [OperationContract(Name = "SaveVotingStatistic")]
        [FaultContract(typeof(EventsServiceException))]
        void SaveVotingStatistic(List<SurveyVoteData> voteData);

        [OperationContract(Name = "SaveConfigConnectionHistory")]
        [FaultContract(typeof(EventsServiceException))]
        void SaveConfigConnectionHistory(ConnectionSettingsConfig settingsHistory);
    }
}
