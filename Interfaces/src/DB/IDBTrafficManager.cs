/*
 * Storage for network traffic totals kept per period, with marking a record as sent and deleting
 * records.
 */
using System;
using Garvifen.Common.BusinessObjects;

namespace Interfaces.DB
{
    public interface IDBTrafficManager
    {
        void UpdateTrafficByPeriod(DateTime period, long value);
        int GetTrafficByPeriod(DateTime period);
        KioskTraffic GetTrafficToSend(DateTime period);
        void MarkTrafficAsSent(int kioskTrafficId);
        void DeleteTraffic(int kioskTrafficId);
        /// <summary>
        /// DateTime overload, separate from the int id overload above it.
        /// </summary>
        void DeleteTraffic(DateTime dateTime);
    }
}
