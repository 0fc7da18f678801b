/*
 * Records a statistic either from its type, object id and optional value (default 0) or from event
 * args.
 */
using System;
using Garvifen.Common.BusinessObjects;

namespace Interfaces.Statistic
{
    public interface IStatisticAccounter
    {
        void Add(StatisticTypes type, int objectId, Decimal value = 0);
        void Add(StatisticEventArgs args);
    }
}
