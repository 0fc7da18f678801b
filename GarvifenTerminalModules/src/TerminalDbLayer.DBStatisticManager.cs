/*
 * Keeps the statistic types that the server sends and the kiosk's statistic rows: one row per
 * type, object and accounting period, counting its events and summing their values. A row waits
 * with need_to_send set until the events sender marks it sent; a later event of the same period
 * sets the flag again, so the row goes out once more with its new totals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using Garvifen.Common.BusinessObjects;

namespace Garvifen.Terminal.Modules
{
    internal partial class TerminalDbLayer
    {
        #region IDBStatisticManager

        /// <summary>
        /// Replaces every statistic type with the server's list in one transaction.
        /// </summary>
        public void UpdateStatisticsTypes(List<StatisticType> info)
        {
            lock (locker)
            {
                using (var transaction = Connection.BeginTransaction())
                {
                    using (var command = new SQLiteCommand("DELETE FROM STATISTIC_TYPES", Connection, transaction))
                        command.ExecuteNonQuery();
                    foreach (var type in info)
                    {
                        using (var command = new SQLiteCommand("INSERT INTO STATISTIC_TYPES (statistic_type_id, statistic_type_name, group_period_type) " +
                                                               "VALUES (@statistic_type_id, @statistic_type_name, @group_period_type)", Connection, transaction))
                        {
                            command.Parameters.Add("@statistic_type_id", DbType.Int32).Value = type.StatisticTypeID;
                            command.Parameters.Add("@statistic_type_name", DbType.String).Value = type.StatisticTypeName;
                            command.Parameters.Add("@group_period_type", DbType.Int32).Value = type.GroupPeriodType;
                            command.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// The type of the event, or null when the server has sent no such type.
        /// </summary>
        public StatisticType GetStatisticType(StatisticEventArgs e)
        {
            using (var command = new SQLiteCommand("SELECT * FROM STATISTIC_TYPES WHERE statistic_type_id = @statistic_type_id", Connection))
            {
                command.Parameters.Add("@statistic_type_id", DbType.Int32).Value = e.TypeID;
                using (var reader = command.ExecuteReader())
                {
                    if (!reader.Read()) return null;
                    return new StatisticType
                    {
                        StatisticTypeID = reader.SafeValue<int>("statistic_type_id"),
                        StatisticTypeName = reader.SafeValue<string>("statistic_type_name"),
                        GroupPeriodType = reader.SafeValue<int>("group_period_type")
                    };
                }
            }
        }

        public List<KioskStatistics> StatisticsToSend
        {
            get
            {
                var statistics = new List<KioskStatistics>();
                using (var command = new SQLiteCommand("SELECT * FROM KIOSK_STATISTICS WHERE need_to_send = 1 ORDER BY kiosk_statistic_id", Connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read()) statistics.Add(ReadKioskStatistic(reader));
                }
                return statistics;
            }
        }

        public void MarkStatisticsAsSend(List<KioskStatistics> kStatistics)
        {
            lock (locker)
            {
                foreach (var statistic in kStatistics)
                {
                    using (var command = new SQLiteCommand("UPDATE KIOSK_STATISTICS SET need_to_send = 0 WHERE kiosk_statistic_id = @kiosk_statistic_id", Connection))
                    {
                        command.Parameters.Add("@kiosk_statistic_id", DbType.Int32).Value = statistic.KioskStatisticID;
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// The row of the type, object (none for null) and accounting period, or null.
        /// </summary>
        public KioskStatistics GetKioskStatistic(int statisticTypeId, int? objId, DateTime accountingTime)
        {
            using (var command = new SQLiteCommand("SELECT * FROM KIOSK_STATISTICS WHERE statistic_type_id = @statistic_type_id " +
                                                   "AND statistic_object_id IS @statistic_object_id AND accounting_date = @accounting_date", Connection))
            {
                command.Parameters.Add("@statistic_type_id", DbType.Int32).Value = statisticTypeId;
                command.Parameters.Add("@statistic_object_id", DbType.Int32).Value = objId;
                command.Parameters.Add("@accounting_date", DbType.DateTime).Value = accountingTime;
                using (var reader = command.ExecuteReader())
                {
                    return reader.Read() ? ReadKioskStatistic(reader) : null;
                }
            }
        }

        /// <summary>
        /// Counts one more event into the row and adds its value.
        /// </summary>
        public void UpdateKioskStatistic(int kioskStatisticId, decimal addStatisticValue)
        {
            lock (locker)
            {
                using (var command = new SQLiteCommand("UPDATE KIOSK_STATISTICS SET statistic_count = statistic_count + 1, " +
                                                       "statistic_value = statistic_value + @value, need_to_send = 1 WHERE kiosk_statistic_id = @kiosk_statistic_id", Connection))
                {
                    command.Parameters.Add("@value", DbType.Decimal).Value = addStatisticValue;
                    command.Parameters.Add("@kiosk_statistic_id", DbType.Int32).Value = kioskStatisticId;
                    command.ExecuteNonQuery();
                }
            }
        }

        public void InsertKioskStatistic(KioskStatistics kioskStatistic)
        {
            lock (locker)
            {
                using (var command = new SQLiteCommand("INSERT INTO KIOSK_STATISTICS (statistic_type_id, statistic_object_id, accounting_date, statistic_value, statistic_count, need_to_send) " +
                                                       "VALUES (@statistic_type_id, @statistic_object_id, @accounting_date, @statistic_value, @statistic_count, @need_to_send)", Connection))
                {
                    command.Parameters.Add("@statistic_type_id", DbType.Int32).Value = kioskStatistic.StatisticTypeID;
                    command.Parameters.Add("@statistic_object_id", DbType.Int32).Value = kioskStatistic.StatisticObjectID;
                    command.Parameters.Add("@accounting_date", DbType.DateTime).Value = kioskStatistic.AccountingDate;
                    command.Parameters.Add("@statistic_value", DbType.Decimal).Value = kioskStatistic.StatisticValue;
                    command.Parameters.Add("@statistic_count", DbType.Int32).Value = kioskStatistic.StatisticCount;
                    command.Parameters.Add("@need_to_send", DbType.Boolean).Value = kioskStatistic.NeedToSend;
                    command.ExecuteNonQuery();
                }
            }
        }

        private static KioskStatistics ReadKioskStatistic(SQLiteDataReader reader)
        {
            return new KioskStatistics
            {
                KioskStatisticID = reader.SafeValue<int>("kiosk_statistic_id"),
                StatisticTypeID = reader.SafeValue<int>("statistic_type_id"),
                StatisticObjectID = reader.SafeValue<int>("statistic_object_id"),
                AccountingDate = reader.SafeValue<DateTime>("accounting_date"),
                StatisticValue = reader.SafeValue<decimal>("statistic_value"),
                StatisticCount = reader.SafeValue<int>("statistic_count"),
                NeedToSend = reader.SafeValue<bool>("need_to_send")
            };
        }

        #endregion
    }
}
