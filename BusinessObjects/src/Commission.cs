/*
 * One fee rule of a service for one payment method: a rate (a fraction of the amount, 0.015 for
 * 1.5%) and a fixed part, bounded by a minimum and a maximum, valid for an amount range, a date
 * range and a time-of-day window, and rounded to RoundGrain.
 */
using System;
using System.Runtime.Serialization;

namespace Garvifen.Common.BusinessObjects
{
    [DataContract(Name = "Commission", Namespace = "")]
    public class Commission
    {
        [DataMember] public int CommissionID { get; set; }
        [DataMember] public int ServiceID { get; set; }
        [DataMember] public DateTime? DateFrom { get; set; }
        [DataMember] public DateTime? DateTo { get; set; }
        /// <summary>
        /// Окно времени суток: берётся только время; TimeFrom позже TimeTo - окно через полночь.
        /// </summary>
        [DataMember] public DateTime? TimeFrom { get; set; }
        [DataMember] public DateTime? TimeTo { get; set; }
        [DataMember] public decimal? AmountFrom { get; set; }
        [DataMember] public decimal? AmountTo { get; set; }
        [DataMember] public decimal? CommissionRate { get; set; }
        [DataMember] public decimal? CommissionSum { get; set; }
        [DataMember] public decimal? CommissionMin { get; set; }
        [DataMember] public decimal? CommissionMax { get; set; }
        /// <summary>
        /// Округлять вниз (RoundLeft) или вверх (RoundRight) до RoundGrain; без флагов или с обоими -
        /// до ближайшего.
        /// </summary>
        [DataMember] public bool? RoundLeft { get; set; }
        [DataMember] public bool? RoundRight { get; set; }
        [DataMember] public decimal? RoundGrain { get; set; }
        [DataMember] public PaymentMethod PaymentMethod { get; set; }
    }
}
