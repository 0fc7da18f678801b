/*
 * Logs events by source and code with string data, returns the entries, marks them as sent, and
 * deletes them by id or by date.
 */
using System.Collections.Generic;
using Interfaces.Event;
using Garvifen.Common.BusinessObjects;

namespace Interfaces.DB
{
    public interface IDBEventManager
    {
        void AddToEventLog(EventSource eventSource, EventCode eventCode, string binData);
        List<EventLog> EventLogs { get; }

        void MarkEventLogsAsSent(string eventLogIds);

        void DeleteEventLogEntry(int eventLogId);

        void DeleteEventLogEntry(System.DateTime dateTime);
    }
}
