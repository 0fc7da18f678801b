/*
 * Inclusive date interval whose setters refuse any value that would put From after To, throwing
 * InvalidOperationException.
 */
using System;

namespace Garvifen.Lj
{
    public class DateTimeRange
    {
        /// <summary>
        /// To is set before From because each setter checks against the other's current value; with
        /// To at MaxValue, any From passes.
        /// </summary>
        public DateTimeRange()
        {
            To = DateTime.MaxValue;
            From = DateTime.MinValue;
        }

        /// <summary>
        /// Chaining this() widens To first, so From is always accepted and To is then checked
        /// against it; a from later than to throws from the To setter.
        /// </summary>
        public DateTimeRange(DateTime from, DateTime to): this()
        {
            From = from;
            To = to;
        }

        /// <summary>
        /// To move an existing range later, set To first, or the From setter throws.
        /// </summary>
        public DateTime From
        {
            get
            {
                return _from;
            }
            set
            {
                if (ValidateRange(value, To))
                {
                    _from = value;
                }
                else
                {
                    throw new InvalidOperationException("Дата начала не может быть больше даты конца");
                }
            }
        }

        public DateTime To { 
            get
            {
                return _to;
            }
            set
            {
                if(ValidateRange(From, value))
                {
                    _to = value;
                }
                else
                {
                    throw new InvalidOperationException("Дата начала не может быть больше даты конца");
                }
            }
        }

        /// <summary>
        /// Both ends are inclusive.
        /// </summary>
        public bool InRange(DateTime dateTime)
        {
            return dateTime >= From && dateTime <= To;
        }

        public static bool ValidateRange(DateTimeRange range)
        {
            return range.From <= range.To;
        }

        public static bool ValidateRange(DateTime from, DateTime to)
        {
            return from <= to;
        }

        private DateTime _from;
        private DateTime _to;
    }
}
