/*
 * Tracks cash cassettes: opening one with a capacity, closing it, listing its bills, and marking
 * install and removal records as sent. Records already sent can then be deleted by period.
 */
using System;
using System.Collections.Generic;
using Garvifen.Common.BusinessObjects;

namespace Interfaces.DB
{
    public interface IDBCassetteManager
    {
        long OpenCassette(int capacity, int kioskId);
        /// <summary>
        /// CloseCassette takes no cassette id, so the store, not the caller, decides which cassette
        /// is closed.
        /// </summary>
        long CloseCassette(int userId, DateTime dateTime);

        List<BillsInfo> GetCassetteBillsInfo(long cassetteId);
        List<BillsInfo> GetCassetteBillsInfoEx(long cassetteId);

        long LastOpenCassetteId { get; }
        Cassette LastOpenCassette { get; }
        long LastCasetteId { get; }
        Cassette InstalledCassette { get; }
        Cassette RemovedCassette { get; }

        Cassette LastRemovedCassette { get; }
        DateTime? GetCassetteRemovedTime(long cassetteId);
        void MarkCassetteInstalledAsSent(long cassId);
        void MarkCassetteRemovedAsSent(long cassId);
        void DeleteCassette(long cassetteId);
        
        void DeleteSentCassettesForPeriod(DateTime dateTime);
    }
}
