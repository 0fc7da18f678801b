// Statistics counted into the database: each event lands in the bucket of its type's period, the
// first event of a bucket inserts its row and the next ones update it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Garvifen.Common.BusinessObjects;
using Statistic;
using Tests.ClientServices;
using Xunit;

namespace Tests.Statistic
{
    public class StatisticsManagerTests : KioskTest
    {
        private readonly StatisticsManager manager = new StatisticsManager();

        private DateTime Bucket(StatisticGroupPeriodType period)
        {
            return manager.GetAccountingDate(new StatisticType { GroupPeriodType = (int)period });
        }

        [Fact]
        public void EventsOfOneBucketShareARow()
        {
            Db.UpdateStatisticsTypes(new List<StatisticType>
            {
                new StatisticType { StatisticTypeID = (int)StatisticTypes.OpenedServiceCount, GroupPeriodType = (int)StatisticGroupPeriodType.Minute }
            });

            manager.Add(StatisticTypes.OpenedServiceCount, 101, 5m);
            var row = WaitForRow(o => o.StatisticCount == 1);
            Assert.Equal(101, row.StatisticObjectID);
            Assert.Equal(5m, row.StatisticValue);
            Assert.Equal(Bucket(StatisticGroupPeriodType.Minute), row.AccountingDate);

            manager.Add(new StatisticEventArgs((int)StatisticTypes.OpenedServiceCount, 101, 2m));
            row = WaitForRow(o => o.StatisticCount == 2);
            Assert.Equal(7m, row.StatisticValue);

            // Events of a type the server did not send are not counted.
            manager.Add(StatisticTypes.Banner, 1);
            Thread.Sleep(300);
            Assert.Single(Db.StatisticsToSend);
        }

        [Fact]
        public void BucketsStartAtTheirPeriod()
        {
            var now = DateTime.Now;
            var minute = Bucket(StatisticGroupPeriodType.Minute);
            Assert.Equal(0, minute.Ticks % TimeSpan.TicksPerMinute);
            Assert.True(now - minute < TimeSpan.FromMinutes(1));
            var hour = Bucket(StatisticGroupPeriodType.Hour);
            Assert.Equal(0, hour.Ticks % TimeSpan.TicksPerHour);
            Assert.True(now - hour < TimeSpan.FromHours(1));
            Assert.Equal(now.Date, Bucket(StatisticGroupPeriodType.Day));
            var week = Bucket(StatisticGroupPeriodType.Week);
            Assert.Equal(DayOfWeek.Monday, week.DayOfWeek);
            Assert.True(now.Date - week < TimeSpan.FromDays(7) && week <= now.Date);
            Assert.Equal(new DateTime(now.Year, now.Month, 1), Bucket(StatisticGroupPeriodType.Month));
        }

        private KioskStatistics WaitForRow(Func<KioskStatistics, bool> done)
        {
            for (var i = 0; i < 50; i++)
            {
                var row = Db.StatisticsToSend.SingleOrDefault();
                if (row != null && done(row)) return row;
                Thread.Sleep(100);
            }
            throw new TimeoutException("the statistic row did not arrive");
        }
    }
}
