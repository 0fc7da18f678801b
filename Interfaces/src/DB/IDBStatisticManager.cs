/*
 * Stores statistic types and per-kiosk statistic rows. Rows are found by type, optional object id
 * and accounting time, then updated with a decimal amount or inserted, and finally marked as sent.
 */
using System;
using System.Collections.Generic;
using Garvifen.Common.BusinessObjects;

namespace Interfaces.DB
{
    public interface IDBStatisticManager
    {
        void UpdateStatisticsTypes(List<StatisticType> info);
        StatisticType GetStatisticType(StatisticEventArgs e);

        List<KioskStatistics> StatisticsToSend { get; }

        void MarkStatisticsAsSend(List<KioskStatistics> kStatistics);

        /// <summary>
        /// objId is nullable, so a statistic can be looked up without any object id.
        /// </summary>
        KioskStatistics GetKioskStatistic(int statisticTypeId, int? objId, DateTime accountingTime);

        void UpdateKioskStatistic(int kioskStatisticId, decimal addStatisticValue);

        void InsertKioskStatistic(KioskStatistics kioskStatistic);
    }
}
