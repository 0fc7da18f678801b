/*
 * Describes one service chosen by the customer and the money tied to it: cash entered, commission,
 * the sum paid on, and whether the amount is valid and paid. Named variables are read and written
 * through two indexers and the HasVariable checks. Property change notifications let bound views
 * follow its values. Commission is obtained either from the pay sum or from the cash sum, and
 * overloads also hand back the Commission record that applied.
 */
using Garvifen.Common.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Interfaces.ClientService
{
    public interface IClientService : INotifyPropertyChanged
    {
        CommissionProcessorBase CommissionProcessor { get; set; }
        IList<Variable> Variables { get; }
        bool HasProperties { get; }
        StringDictionary Properties { get; }
        string PropsStr { get; }
        ServiceInfo Service { get; set; }
        IList<Commission> Commissions { get; }
        int ServiceId { get; }
        DateTime? PayOpenTime { get; set; }
        string EntryPage { get; set; }
        /// <summary>
        /// OverrideService is write-only, so any reading of the service goes through Service.
        /// </summary>
        ServiceInfo OverrideService { set; }
        bool IsValid { get; set; }
        bool IsPaid { get; set; }
        PaymentInfo PayInfo { get; }

        /// <summary>
        /// Callers can set only the cash total, while the commission and pay totals are read-only
        /// here.
        /// </summary>
        decimal TotalCashSum { get; set; }
        decimal TotalCommSum { get; }
        decimal TotalPaySum { get; }

        int? StatusCodeId { get; set; }
        string PayDesc { get; set; }

        long KioskLockId { get; set; }

        void SetFixedPrice(decimal amount);
        decimal? UserMoneyInput { get; set; }
        decimal? UserMoneyCash { get; set; }
        decimal AdditionalCommission { get; }
        decimal? ReservMoneyCash { get; }

        long PayId { get; set; }

        string DisplayData { get; set; }

        bool IsFixedPrice { get; set; }
        bool IsDelivery { get; set; }

        // minimum possible cash amount to validate to pay for service
        decimal MinRequiredCash { get; }
        // maximum possible cash amount to validate to pay for service
        decimal MaxPossibleCash { get; }

        // get commission by income money
        decimal CommissionByPaySum(decimal paySum);
        /// <summary>
        /// The out overloads return the amount and also the Commission record chosen, which can
        /// then be kept in UsedCommission.
        /// </summary>
        decimal CommissionByPaySum(decimal paySum, out Commission commission);

        // get commission by cash money
        decimal CommissionByCashSum(decimal cashSum);
        decimal CommissionByCashSum(decimal cashSum, out Commission commission);

        Commission GetRequiredCommission(decimal totalSumReceived);

        Commission UsedCommission { get; set; }

        void UpdateMoneyValues();

        object this[string name] { get; set; }
        /// <summary>
        /// The two-key indexer is set-only, so a VariableType can be given when writing, but every
        /// read goes through the single-key indexer.
        /// </summary>
        object this[string name, VariableType type] { set; }
        bool HasVariable(string name);
        bool HasVariable(string name, string value);
        bool HasNotNullVariable(string name);
        bool IsMoneyAmountValid();
        bool IsMoneyAmountValid(decimal amount);

        /// <summary>
        /// flag that directly shows that service was selected by user (made by tap etch), not
        /// by code of barcode for example.
        /// </summary>
        bool IsUserSelected { get; set; }

        /// <summary>
        /// debt service verification made by check rules instead of mask
        /// </summary>
        bool IsMarkedAsInvalid { get; set; }


        ICollection<ServiceDisplayRequisite> DisplayRequisites { get; }
        void SetDisplayRequisite(ServiceDisplayRequisite requisite);

        PaymentMethod PaymentMethod { get; set; }
        PaymentSource PaymentSource { get; set; }
        /// <summary>
        /// The offered methods are a read-only sequence, and PaymentMethod and PaymentSource hold
        /// the ones in use.
        /// </summary>
        IEnumerable<PaymentMethod> AvailablePaymentMethods { get; }

        string UtmTags { get; set; }
        
    }
}
