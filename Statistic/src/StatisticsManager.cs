/*
 * Records statistic events by handing each one to a thread-pool worker. The worker looks up the
 * event's statistic type and rounds the current local time down to that type's grouping period. It
 * then either updates the existing kiosk statistic for that type, object and date, or inserts a
 * new record flagged for sending. The database manager is resolved on first use and then shared by
 * all workers, and any exception inside a worker is logged rather than passed on. The class also
 * turns a string into a lowercase hex MD5 hash.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Threading;
using log4net;
using Garvifen.Common.BusinessObjects;
using Interfaces.Statistic;
using Interfaces;
using Interfaces.DB;
using Utilities;


namespace Statistic
{
    class StatisticsManager : ICryptoSystem, IStatisticAccounter 
    {
        //=================================================================================
        //общие данные
        //=================================================================================
        private static readonly ILog Logger = LogManager.GetLogger("StatisticsManager");

        //=================================================================================
        //ICryptoSystem
        //=================================================================================
        public string GetMD5Hash(string str)
        {
            MD5CryptoServiceProvider provider = new MD5CryptoServiceProvider();
            // Text is encoded as UTF-16 and then converted to the machine's default ANSI code page
            // before hashing, so the hash depends on that system setting. A null string throws
            // here.
            byte[] str_original = Encoding.Unicode.GetBytes(str);
            byte[] str_converted = Encoding.Convert(Encoding.Unicode, Encoding.Default, str_original);

            str_converted = provider.ComputeHash(str_converted);

            StringBuilder stringBuilder = new StringBuilder();
            // Each byte becomes two hex digits, so the result is always 32 characters long.
            foreach (byte bChar in str_converted)
                stringBuilder.Append(bChar.ToString("x2"));

            return stringBuilder.ToString().ToLower();
        }

        private IDBStatisticManager statisticManager;
        protected IDBStatisticManager StatisticManager
        {
            // Resolved on first access and cached in the field for every later call.
            get { return statisticManager ?? (statisticManager = DependencyManager.Resolve<IDBStatisticManager>()); }
        }

        //учет события статистики.  
        public void Add(StatisticTypes type, int objectId, decimal value = default(decimal))
        {
            Add(new StatisticEventArgs((int)type, objectId, value));
        }

        /// <summary>
        /// Добавление события статистики
        /// </summary>
        public void Add(StatisticEventArgs args)
        {
            // Returns at once and the save runs on a pool thread, so the caller gets no result or
            // exception, and events queued close together may be saved in any order.
            ThreadPool.QueueUserWorkItem(w => SaveStatisticEvent(args));
        }

        /// <summary>
        /// Фактическое сохранение объектов статистики 
        /// </summary>
        private void SaveStatisticEvent(StatisticEventArgs args)
        {
            try
            {
                var statisType = StatisticManager.GetStatisticType(args);
                // Events whose type the database does not know are dropped without logging.
                if (statisType == null)
                    return;
                var accountingDate = GetAccountingDate(statisType);
                // A record is identified by type ID, object ID and the rounded date, so for a
                // Minute type two events within the same minute reach the same record.
                var kstat = StatisticManager.GetKioskStatistic(statisType.StatisticTypeID, args.ObjectID, accountingDate);
                if (kstat != null)
                {
                    // Only the event's value is passed; how count and value are accumulated is up
                    // to the database manager.
                    StatisticManager.UpdateKioskStatistic(kstat.KioskStatisticID, args.Value);
                }
                else
                {
                    // A new bucket starts with count 1 and the event's value, and is marked as
                    // needing to be sent.
                    var ks = new KioskStatistics
                    {
                        StatisticTypeID = statisType.StatisticTypeID,
                        AccountingDate = accountingDate,
                        NeedToSend = true,
                        StatisticObjectID = args.ObjectID,
                        StatisticValue = args.Value,
                        StatisticCount = 1
                    };
                    StatisticManager.InsertKioskStatistic(ks);
                }

            }
            catch (Exception e)
            {
                Logger.Error(String.Format("Ошибка учета статистики. Входные: type={0}, object={1}, value={2}", args.TypeID, args.ObjectID, args.Value), e);
            }
        }

        /// <summary>
        /// Получение даты учета статистики 
        /// на основе группируемой даты
        /// </summary>
        public DateTime GetAccountingDate(StatisticType statisType)
        {
            // Local time is used, not UTC.
            var date = DateTime.Now;

            // A period value not listed below leaves the current time unrounded.
            switch ((StatisticGroupPeriodType)statisType.GroupPeriodType)
            {
                case StatisticGroupPeriodType.Day:
                    date = date.Date;
                    break;
                case StatisticGroupPeriodType.Hour:
                    // Example: 14:37:25 becomes 14:37:00 and then 14:00:00; for Minute only the
                    // first step applies.
                    date = date.AddTicks(-(date.Ticks % TimeSpan.TicksPerMinute));
                    date = date.AddMinutes(-date.Minute);
                    break;
                case StatisticGroupPeriodType.Minute:
                    date = date.AddTicks(-(date.Ticks % TimeSpan.TicksPerMinute));
                    break;
                case StatisticGroupPeriodType.Week:
                    date = date.Date;
                    var dayCount = 0;
                    // Counts days since Monday, so weeks start on Monday; a Sunday on the 14th
                    // goes back 6 days to Monday the 8th.
                    switch (date.DayOfWeek)
                    {
                        case DayOfWeek.Monday:
                            dayCount = 0;
                            break;
                        case DayOfWeek.Tuesday:
                            dayCount = 1;
                            break;
                        case DayOfWeek.Wednesday:
                            dayCount = 2;
                            break;
                        case DayOfWeek.Thursday:
                            dayCount = 3;
                            break;
                        case DayOfWeek.Friday:
                            dayCount = 4;
                            break;
                        case DayOfWeek.Saturday:
                            dayCount = 5;
                            break;
                        case DayOfWeek.Sunday:
                            dayCount = 6;
                            break;
                    }
                    date = date.AddDays(-dayCount);
                    break;
                case StatisticGroupPeriodType.Month:
                    // Subtracts day minus one days: the 17th goes back 16 days to the 1st at
                    // midnight.
                    date = date.Date.AddDays(-date.Day + 1);
                    break;
            }

            return date;
        }

    }
}
