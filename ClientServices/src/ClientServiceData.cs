/*
 * Holds the state of one payment and works out its money figures on every read: the amount
 * credited to the service and the fee come from TotalCashSum and the service's commissions for the
 * current PaymentMethod. The fee processor is chosen on each read, and every fee adds
 * AdditionalCommission, which is derived from Variables. Reading the totals overwrites
 * UsedCommission, so it reflects whichever figure was read last. Variables act as a store keyed by
 * name that feeds Properties, PropsStr and DisplayData, and most setters raise PropertyChanged
 * only when the value really changes.
 */
using Interfaces.ClientService;
using Garvifen.Common.BusinessObjects;
using Utilities;
using Utilities.ExtensionHelpers;

namespace ClientServices
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Text;

    public class ClientServiceData : IClientService, INotifyPropertyChanged
    {
        /// <summary>
        /// Observable, so bound views see requisites being added and removed without a separate
        /// notification.
        /// </summary>
        private readonly ICollection<ServiceDisplayRequisite> _displayRequisites = new ObservableCollection<ServiceDisplayRequisite>();

        private ServiceInfo _serviceInfo;

        private bool _isPaid;

        private decimal? _userMoneyCash;

        private decimal? _userMoneyInput;

        private bool _isFixedPrice;

        private bool _isUserSelected;

        private bool _isMarkedAsInvalid;

        private bool _isDelivery;

        private bool _isValid;

        /// <summary>
        /// Written as an out argument by the TotalCommSum and TotalPaySum getters, not only through
        /// the UsedCommission setter.
        /// </summary>
        private Commission _usedCommission;
        private CommissionProcessorBase _commissionProcessor;
        private decimal _totalCashSum;
        /// <summary>
        /// Shared by all instances; both processors are selected by PaymentMethod or by the
        /// Standart* methods instead of the per-instance _commissionProcessor.
        /// </summary>
        private static readonly CommissionProcessorVat VatCommissionProcessor = new CommissionProcessorVat();
        private static readonly CommissionProcessorStandart StandartCommissionProcessor = new CommissionProcessorStandart();

        /// <summary>
        /// Variables is created before Service is assigned, so handlers reacting to the Service
        /// notification can already read it. The per-instance processor set here is used only while
        /// the method is Cash or Undefined.
        /// </summary>
        public ClientServiceData(ServiceInfo serviceInfo)
        {
            this.Variables = new List<Variable>();
            this.CommissionProcessor = new CommissionProcessorStandart();
            this.Service = serviceInfo;
        }

        /// <summary>
        /// Changing the method raises no notification, yet it changes Commissions, the processor
        /// and every derived sum.
        /// </summary>
        public PaymentMethod PaymentMethod { get; set; } = PaymentMethod.Cash;

        /// <summary>
        /// Any method other than Cash or Undefined always gets the shared VAT processor, so a value
        /// assigned here only takes effect for Cash or Undefined.
        /// </summary>
        public CommissionProcessorBase CommissionProcessor
        {
            get
            {
                if (PaymentMethod != PaymentMethod.Cash && PaymentMethod != PaymentMethod.Undefined)
                {
                    return VatCommissionProcessor;
                }
                return _commissionProcessor;
            }
            set { _commissionProcessor = value; }
        }

        public decimal TotalCashSum
        {
            get
            {
                return _totalCashSum;
            }
            // Notifies the two derived totals as well, because they have no setters of their own
            // and change whenever the cash changes. This setter raises its events even when the
            // value is unchanged.
            set
            {
                _totalCashSum = value;
                NotifyPropertyChanged("TotalCashSum");
                NotifyPropertyChanged("TotalCommSum");
                NotifyPropertyChanged("TotalPaySum");
            }
        }

        public decimal TotalCommSum
        {
            get
            {
                // For a fixed price the fee is worked out from the intended pay amount and capped
                // at the cash so far. For example, a fee of 5 with 3 inserted gives 3.
                if (IsFixedPrice)
                {
                    var totalCommission = CommissionByPaySum(UserMoneyInput.Value, out _usedCommission);
                    if (totalCommission > TotalCashSum)
                    {
                        return TotalCashSum;
                    }
                    return totalCommission;
                }
                // Otherwise the fee is whatever the cash does not cover in the pay sum. For
                // example, 100 inserted with a pay sum of 95 gives 5.
                return TotalCashSum - TotalPaySum;
            }
        }

        public decimal TotalPaySum
        {
            get
            {
                decimal totalCommission;
                // With a known target amount the fee is computed forward from that amount; without
                // one it is extracted from the cash inserted.
                if (IsFixedPrice || UserMoneyInput.HasValue)
                {
                    totalCommission = CommissionByPaySum(UserMoneyInput.Value, out _usedCommission);
                }
                else
                {
                    totalCommission = CommissionByCashSum(TotalCashSum, out _usedCommission);
                }

                var calculateProxySum = TotalCashSum - totalCommission;
                // Clamped so that cash below the fee yields 0 rather than a negative pay sum. For
                // example, 3 inserted against a fee of 5 gives 0.
                calculateProxySum = calculateProxySum < 0 ? 0 : calculateProxySum;

                return calculateProxySum;
            }
        }

        public decimal? UserMoneyInput
        {
            get
            {
                // A stored amount, whether set directly or cached below, always wins over a
                // derived one.
                if (_userMoneyInput.HasValue)
                {
                    return _userMoneyInput.Value;
                }

                var userMoneyCash = UserMoneyCash;

                if (IsFixedPrice)
                {
                    // Stores the derived amount through the setter, which raises UserMoneyInput.
                    // After that _userMoneyInput has a value, so IsFixedPrice keeps returning true
                    // for this instance.
                    UserMoneyInput = userMoneyCash.Value - this.CommissionByPaySum(this.Service.Service.PayMin.Value);
                    return _userMoneyInput;
                }

                if (!userMoneyCash.HasValue)
                {
                    return null;
                }

                // Without a fixed price the amount is the target cash minus the fee contained in
                // it. For example, 105 cash with a fee of 5 gives 100.
                return userMoneyCash.Value - CommissionByCashSum(userMoneyCash.Value);
            }

            set
            {
                if (_userMoneyInput != value)
                {
                    _userMoneyInput = value;
                    NotifyPropertyChanged("UserMoneyInput");
                }
            }
        }

        public decimal? UserMoneyCash
        {
            get
            {
                if (_userMoneyCash.HasValue)
                {
                    return _userMoneyCash;
                }

                var payMin = this.Service.Service.PayMin;

                if (IsFixedPrice)
                {
                    // Uses the standard processor whatever the payment method: PayMin 100 with a
                    // standard fee of 3 gives 103.
                    return payMin.Value + this.StandartCommissionByPaySum(payMin.Value);
                }

                return null;
            }

            set
            {
                // Both the stored cash and ReservMoneyCash accept null, and UpdateMoneyValues then
                // notifies both amounts, since the input amount is derived from the cash.
                if (_userMoneyCash != value)
                {
                    _userMoneyCash = value;
                    ReservMoneyCash = value;
                    this.UpdateMoneyValues();
                }
            }
        }

        /// <summary>
        /// Order matters: setting the flag and the amount first makes IsFixedPrice true before the
        /// cash target is stored. For a price of 100 and a fee of 2 on that sum, the cash target
        /// becomes 102.
        /// </summary>
        public void SetFixedPrice(decimal price)
        {
            this.IsFixedPrice = true;
            UserMoneyInput = price;
            UserMoneyCash = price + CommissionByPaySum(price);
        }

        public IList<Variable> Variables { get; }

        /// <summary>
        /// Only Filter and Requisite variables count as properties; other types are internal and
        /// never reach Properties or PropsStr.
        /// </summary>
        public bool HasProperties => this.Variables.Any(o => o.VarType == VariableType.Filter || o.VarType == VariableType.Requisite);

        public StringDictionary Properties
        {
            get
            {
                // StringDictionary keys are case-insensitive and Add throws on a repeated key, so
                // two such variables whose names differ only in case make this getter throw.
                var properties = new StringDictionary();
                foreach (var item in this.Variables.Where(o => o.VarType == VariableType.Filter || o.VarType == VariableType.Requisite).ToArray())
                {
                    properties.Add(item.Name, ValueFormatter.Trim(item));
                }

                return properties;
            }
        }

        public string PropsStr
        {
            get
            {
                if (!this.HasProperties)
                {
                    return string.Empty;
                }

                var elseProperties = new StringBuilder();

                foreach (System.Collections.DictionaryEntry item in this.Properties)
                {
                    // Builds name=value pairs each ending in ';'. Semicolons and equals signs
                    // inside values become %3B and %3D, so "a=b;c" under the key account becomes
                    // "account=a%3Db%3Bc;". Keys are not escaped, and the order follows dictionary
                    // enumeration, not Variables.
                    elseProperties.Append(string.Format("{0}={1};", item.Key, item.Value.ToString().Replace(";", "%3B").Replace("=", "%3D")));
                }

                return elseProperties.ToString();
            }
        }

        public ServiceInfo Service
        {
            get
            {
                // An override, once assigned, shadows the stored service for every read, including
                // commissions and limits. The setter below only replaces the stored one.
                return this.OverrideService ?? _serviceInfo;
            }

            set
            {
                if (!ReferenceEquals(_serviceInfo, value))
                {
                    _serviceInfo = value;
                    NotifyPropertyChanged("Service");
                }
            }
        }

        /// <summary>
        /// Rebuilt on every access from the current service and payment method; it is null when
        /// there is no service.
        /// </summary>
        public IList<Commission> Commissions => Service?.PayCommissions.Where(o => o.PaymentMethod == PaymentMethod).ToList();

        public PaymentSource PaymentSource { get; set; }

        public IEnumerable<PaymentMethod> AvailablePaymentMethods => Service?.PayCommissions.Select(o => o.PaymentMethod).Distinct();

        public int ServiceId
        {
            get
            {
                // Falls back to 0 when either the service or its inner record is missing.
                return Service?.Service?.ServiceID ?? 0;
            }
        }

        public DateTime? PayOpenTime { get; set; }

        public string EntryPage { get; set; }

        /// <summary>
        /// Write-only from outside; it is read only through Service.
        /// </summary>
        public ServiceInfo OverrideService { private get; set; }

        public bool IsValid
        {
            get
            {
                return _isValid;
            }
            set
            {
                if (_isValid != value)
                {
                    _isValid = value;
                    NotifyPropertyChanged("IsValid");
                }
            }
        }

        public bool IsPaid
        {
            get
            {
                return _isPaid;
            }
            set
            {
                if (_isPaid != value)
                {
                    _isPaid = value;
                    NotifyPropertyChanged("IsPaid");
                }
            }
        }

        public bool IsUserSelected
        {
            get
            {
                return _isUserSelected;
            }
            set
            {
                if (_isUserSelected != value)
                {
                    _isUserSelected = value;
                    NotifyPropertyChanged("IsUserSelected");
                }
            }
        }

        public bool IsMarkedAsInvalid
        {
            get
            {
                return _isMarkedAsInvalid;
            }
            set
            {
                if (_isMarkedAsInvalid != value)
                {
                    _isMarkedAsInvalid = value;
                    NotifyPropertyChanged("IsMarkedAsInvalid");
                }
            }
        }

        public ICollection<ServiceDisplayRequisite> DisplayRequisites => _displayRequisites;

        /// <summary>
        /// The requisite is matched on Name together with IsUid, so an entry with the same name but
        /// a different IsUid stays alongside the new one.
        /// </summary>
        public void SetDisplayRequisite(ServiceDisplayRequisite requisite)
        {
            DisplayRequisites.RemoveWhere(o => o.Name == requisite.Name && o.IsUid == requisite.IsUid);
            DisplayRequisites.Add(requisite);
        }

        public PaymentInfo PayInfo
        {
            get
            {
                // The commission rule is looked up for the cash inserted so far; when none
                // applies, the rate and limits are passed as null and the commission id as 0.
                // Reading the totals here also updates UsedCommission.
                var com = GetRequiredCommission(TotalCashSum);
                if (com != null)
                {
                    return new PaymentInfo(
                        Service.Service.PayMin, Service.Service.PayMax,
                        Service.Service.Currency.CurrencyShortName,
                        com.CommissionRate, com.CommissionSum, com.CommissionMin,
                        com.CommissionMax, TotalCommSum, TotalPaySum, TotalCashSum, com.CommissionID);
                }

                return new PaymentInfo(
                    Service.Service.PayMin, Service.Service.PayMax,
                    Service.Service.Currency.CurrencyShortName,
                    null, null, null, null, TotalCommSum, TotalPaySum, TotalCashSum, 0);
            }
        }

        public Commission UsedCommission
        {
            get
            {
                return _usedCommission;
            }
            set
            {
                _usedCommission = value;
            }
        }

        public int? StatusCodeId { get; set; }

        public string PayDesc { get; set; }

        public long KioskLockId { get; set; }

        /// <summary>
        /// Computed from Variables on every read, so changing a variable changes every fee at once.
        /// </summary>
        public decimal AdditionalCommission => this.CommissionProcessor.AdditionalCommission(this.Variables);

        /// <summary>
        /// A copy of the last value assigned to UserMoneyCash, including null. It is never filled
        /// by the derived getter.
        /// </summary>
        public decimal? ReservMoneyCash { get; private set; }

        public long PayId { get; set; }

        public string DisplayData
        {
            get
            {
                // Priority runs: an explicit override first, then the value set through this
                // property, then the first matching requisite in Variables order. Empty is
                // returned when none of these exist.
                if (this.HasNotNullVariable("display_data_override"))
                {
                    return this["display_data_override"].ToString();
                }

                if (this.HasNotNullVariable("_display_data_"))
                {
                    return this["_display_data_"].ToString();
                }

                foreach (var variable in this.Variables.Where(o => o.VarType == VariableType.Requisite))
                {
                    switch (variable.Name)
                    {
                        case "tel_number":
                        case "acc_number":
                        case "invoice_no":
                        case "invoice_number":
                        case "payer_name":
                            return variable.Value.ToString();
                    }
                }

                return string.Empty;
            }

            set
            {
                // Stored with type None, so it is neither a Filter nor a Requisite and never
                // appears in Properties or PropsStr.
                this["_display_data_", VariableType.None] = value;
            }
        }

        public bool IsFixedPrice
        {
            get
            {
                if (_isFixedPrice)
                {
                    return true;
                }

                // A stored input amount alone makes the price fixed, so this setter cannot return
                // the state to non-fixed while an amount is stored.
                if (_userMoneyInput.HasValue)
                {
                    return true;
                }

                // A service whose PayMin equals its PayMax is treated as fixed-price even without
                // a call to SetFixedPrice.
                return Service.Service.PayMin.HasValue && Service.Service.PayMin == Service.Service.PayMax;
            }

            set
            {
                if (_isFixedPrice != value)
                {
                    _isFixedPrice = value;
                    NotifyPropertyChanged("IsFixedPrice");
                }
            }
        }

        public bool IsDelivery
        {
            get
            {
                return _isDelivery;
            }
            set
            {
                if (_isDelivery != value)
                {
                    _isDelivery = value;
                    NotifyPropertyChanged("IsDelivery");
                }
            }
        }

        public decimal MinRequiredCash
        {
            get
            {
                if (this.IsPaid)
                {
                    return 0;
                }

                // The target is the cash already chosen, or PayMin plus its fee. For example,
                // PayMin 50 with a fee of 2 and 20 inserted leaves 32. The result goes negative
                // once more than the target has been inserted.
                var userMoneyCashValue = this.UserMoneyCash ?? (Service.Service.PayMin.GetValueOrDefault() + CommissionByPaySum(Service.Service.PayMin.GetValueOrDefault()));

                return userMoneyCashValue - TotalCashSum;
            }
        }

        public decimal MaxPossibleCash
        {
            get
            {
                var userMoneyCashValue = UserMoneyCash;
                if (userMoneyCashValue.HasValue)
                {
                    return userMoneyCashValue.Value - TotalCashSum;
                }

                // With no cash target the limit is PayMax plus its fee, minus the pay sum so far:
                // PayMax 1000 with a fee of 10 and a pay sum of 200 gives 810. 9999 is returned
                // when PayMax is absent.
                return Service.Service.PayMax.HasValue
                            ? Service.Service.PayMax.Value + CommissionByPaySum(Service.Service.PayMax.Value) - TotalPaySum
                            : new decimal(9999);
            }
        }

        public decimal CommissionByPaySum(decimal paySum)
        {
            Commission comm;
            return this.CommissionByPaySum(paySum, out comm);
        }

        public decimal CommissionByPaySum(decimal paySum, out Commission comm)
        {
            // Fees use PayOpenTime when it is set and the current UTC time otherwise, so the time
            // of a payment fixes which rule applies.
            return this.CommissionProcessor.CommissionByPaySum(this.Commissions, paySum, this.PayOpenTime.HasValue ? this.PayOpenTime.Value : DateTime.UtcNow, out comm) + AdditionalCommission;
        }

        public decimal StandartCommissionByPaySum(decimal paySum)
        {
            Commission comm;
            return this.StandartCommissionByPaySum(paySum, out comm);
        }

        public decimal StandartCommissionByPaySum(decimal paySum, out Commission comm)
        {
            // Always the shared standard processor, whatever the payment method.
            return StandartCommissionProcessor.CommissionByPaySum(this.Commissions, paySum, this.PayOpenTime.HasValue ? this.PayOpenTime.Value : DateTime.UtcNow, out comm) + AdditionalCommission;
        }

        public decimal CommissionByCashSum(decimal cashSum)
        {
            Commission comm;
            return this.CommissionByCashSum(cashSum, out comm);
        }

        public decimal CommissionByCashSum(decimal cashSum, out Commission comm)
        {
            // The additional fee is taken off the cash before the processor runs and then added
            // back. For example, with 110 cash, an additional fee of 5 and a processor fee of 3 on
            // 105, the result is 8.
            return this.CommissionProcessor.CommissionByCashSum(this.Commissions, cashSum - AdditionalCommission, this.PayOpenTime.HasValue ? this.PayOpenTime.Value : DateTime.UtcNow, out comm) + AdditionalCommission;
        }

        public Commission GetRequiredCommission(decimal totalSumReceived)
        {
            return this.CommissionProcessor.GetRequiredCommission(this.Commissions, totalSumReceived, this.PayOpenTime.HasValue ? this.PayOpenTime.Value : DateTime.UtcNow);
        }

        public void UpdateMoneyValues()
        {
            NotifyPropertyChanged("UserMoneyCash");
            NotifyPropertyChanged("UserMoneyInput");
        }

        /// <summary>
        /// Names are matched exactly and case-sensitively. The getter returns null both for a
        /// missing variable and for a null value. The setter keeps the existing type, and a new
        /// variable gets the type Variable's initialiser gives it.
        /// </summary>
        public object this[string name]
        {
            get
            {
                var variable = this.Variables.FirstOrDefault(o => o.Name == name);
                if (variable != null)
                {
                    return variable.Value;
                }

                return null;
            }

            set
            {
                var variable = this.Variables.FirstOrDefault(o => o.Name == name);
                if (variable != null)
                {
                    variable.Value = value;
                }
                else
                {
                    this.Variables.Add(new Variable { Name = name, Value = value });
                }
            }
        }

        /// <summary>
        /// Unlike the single-name setter, this one also overwrites the type of an existing
        /// variable.
        /// </summary>
        public object this[string name, VariableType type]
        {
            set
            {
                var variable = this.Variables.FirstOrDefault(o => o.Name == name);
                if (variable != null)
                {
                    variable.Value = value;
                    variable.VarType = type;
                }
                else
                {
                    this.Variables.Add(new Variable(name, value, type));
                }
            }
        }

        public bool HasVariable(string name)
        {
            return this.Variables?.FirstOrDefault(o => o.Name == name) != null;
        }

        public bool HasVariable(string name, string value)
        {
            // Values are compared with object.Equals, so a non-string value such as the number 5
            // never matches the text "5".
            return this.Variables != null && this.Variables.Any(o => o.Name == name && Equals(o.Value, value));
        }

        public bool HasNotNullVariable(string name)
        {
            return this.Variables != null && this.Variables.Any(o => o.Name == name && o.Value != null);
        }

        /// <summary>
        /// False whenever no input amount can be stored or derived.
        /// </summary>
        public bool IsMoneyAmountValid()
        {
            return this.UserMoneyInput.HasValue && this.IsMoneyAmountValid(this.UserMoneyInput.Value);
        }

        /// <summary>
        /// Both bounds are inclusive and each is optional: with PayMin 10 and PayMax 500, both 10
        /// and 500 pass and 9.99 fails.
        /// </summary>
        public bool IsMoneyAmountValid(decimal amount)
        {
            if (this.Service.Service.PayMin != null && amount < this.Service.Service.PayMin.Value)
            {
                return false;
            }
            if (this.Service.Service.PayMax.HasValue)
            {
                return amount <= this.Service.Service.PayMax.Value;
            }

            return true;
        }

        public override string ToString()
        {
            if (Service == null)
            {
                return string.Empty;
            }

            return Service.Name;
        }

        /// <summary>
        /// Raised by setters only on a real change, except TotalCashSum, which always raises its
        /// event together with the two totals derived from it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region Implementation of INotifyPropertyChanged

        [Annotations.NotifyPropertyChangedInvocator]
        protected void NotifyPropertyChanged(string name)
        {
            // The handler is copied to a local before it is invoked.
            var handler = this.PropertyChanged;
            if (this.PropertyChanged != null && handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        public string UtmTags { get; set; }
    }
}
