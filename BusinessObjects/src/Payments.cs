/*
 * A payment as the database stores it and the payments service receives it, with its parameters,
 * bills and cassette; the notification asked for after it; how it was paid and where the customer
 * found the service; the figures of the payment in progress and the events that carry them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Garvifen.Common.BusinessObjects
{
    [DataContract(Name = "Payment", Namespace = "")]
    public class Payment
    {
        public Payment()
        {
            Bills = new List<BillsInfo>();
            Params = new List<PaymentParam>();
        }

        [DataMember] public long PayID { get; set; }
        [DataMember] public long? ParentPayID { get; set; }
        [DataMember] public int PayMethodID { get; set; }
        [DataMember] public int ServiceID { get; set; }
        [DataMember] public string Properties { get; set; }
        [DataMember] public decimal CashAmount { get; set; }
        [DataMember] public decimal PayAmount { get; set; }
        [DataMember] public decimal CommAmount { get; set; }
        [DataMember] public DateTime TimeOpened { get; set; }
        [DataMember] public DateTime TimeClosed { get; set; }
        [DataMember] public int? StatusCodeId { get; set; }
        [DataMember] public string PayDesc { get; set; }
        [DataMember] public int? NcpId { get; set; }
        [DataMember] public int? CommId { get; set; }
        [DataMember] public PaymentSource PaymentSource { get; set; }
        [DataMember] public string UtmTags { get; set; }
        [DataMember] public List<BillsInfo> Bills { get; set; }
        [DataMember] public Cassette Cassette { get; set; }
        [DataMember] public List<PaymentParam> Params { get; set; }

        /// <summary>
        /// Разбирает Properties вида "имя=значение;" обратно в словарь; %3B и %3D в значениях
        /// становятся ';' и '='. Пары без '=' пропускаются, повторное имя берёт последнее значение.
        /// </summary>
        public Dictionary<string, string> GetParameterDictionary()
        {
            var result = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(Properties)) return result;
            foreach (var pair in Properties.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var index = pair.IndexOf('=');
                if (index <= 0) continue;
                result[pair.Substring(0, index)] = pair.Substring(index + 1).Replace("%3D", "=").Replace("%3B", ";");
            }
            return result;
        }
    }

    [DataContract(Name = "PaymentParam", Namespace = "")]
    public class PaymentParam
    {
        public PaymentParam(long payId, string name, string value)
        {
            PayId = payId;
            Name = name;
            Value = value;
        }

        [DataMember] public long PayId { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Value { get; set; }
    }

    [DataContract(Name = "PaymentNotification", Namespace = "")]
    public class PaymentNotification
    {
        [DataMember] public long PayId { get; set; }
        [DataMember] public NotificationType NotifyBy { get; set; }
        [DataMember] public string Recipient { get; set; }
    }

    [DataContract(Namespace = "")]
    public enum NotificationType : byte
    {
        [EnumMember] Email = 1,
        [EnumMember] Sms = 2
    }

    /// <summary>
    /// Способ оплаты; значение хранится в pay_method_id.
    /// </summary>
    [DataContract(Namespace = "")]
    public enum PaymentMethod
    {
        [EnumMember] Undefined = 0,
        [EnumMember] Cash = 1,
        [EnumMember] BankCard = 2
    }

    /// <summary>
    /// Откуда клиент пришёл к услуге; флаги складываются по ходу выбора.
    /// </summary>
    [Flags]
    [DataContract(Namespace = "")]
    public enum PaymentSource
    {
        [EnumMember] None = 0,
        [EnumMember] BasicSource = 1,
        [EnumMember] NewService = 2,
        [EnumMember] FullSearch = 4,
        [EnumMember] ListSearch = 8,
        [EnumMember] MultiService = 16,
        [EnumMember] GroupButton = 32,
        [EnumMember] MainMenu = 64,
        [EnumMember] CashBox = 128,
        [EnumMember] ChangeCashUnit = 256,
        [EnumMember] PaymentBatch = 512,
        [EnumMember] System = 1024
    }

    /// <summary>
    /// Суммы текущего платежа и применённое правило комиссии; PaymentsReceiver переносит каждое
    /// свойство в переменную с тем же именем.
    /// </summary>
    public class PaymentInfo
    {
        public PaymentInfo(decimal? payMin, decimal? payMax, string currencyShortName, decimal? commissionRate,
            decimal? commissionSum, decimal? commissionMin, decimal? commissionMax, decimal totalCommSum,
            decimal totalPaySum, decimal totalCashSum, int commissionId)
        {
            PayMin = payMin;
            PayMax = payMax;
            CurrencyShortName = currencyShortName;
            CommissionRate = commissionRate;
            CommissionSum = commissionSum;
            CommissionMin = commissionMin;
            CommissionMax = commissionMax;
            TotalCommSum = totalCommSum;
            TotalPaySum = totalPaySum;
            TotalCashSum = totalCashSum;
            CommissionId = commissionId;
        }

        public decimal? PayMin { get; private set; }
        public decimal? PayMax { get; private set; }
        public string CurrencyShortName { get; private set; }
        public decimal? CommissionRate { get; private set; }
        public decimal? CommissionSum { get; private set; }
        public decimal? CommissionMin { get; private set; }
        public decimal? CommissionMax { get; private set; }
        public decimal TotalCommSum { get; private set; }
        public decimal TotalPaySum { get; private set; }
        public decimal TotalCashSum { get; private set; }
        public int CommissionId { get; private set; }
    }

    public class PaymentEventArgs : EventArgs
    {
        public PaymentEventArgs(PaymentInfo paymentInfo)
        {
            PaymentInfo = paymentInfo;
        }

        public PaymentInfo PaymentInfo { get; private set; }
    }

    /// <summary>
    /// Просьба показать клиенту текст словаря с данным UID.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(int uid)
        {
            Uid = uid;
        }

        public int Uid { get; private set; }
    }

    /// <summary>
    /// Ошибки, из-за которых приём платежей останавливается; флаги, их может быть несколько сразу.
    /// </summary>
    [Flags]
    [DataContract(Namespace = "")]
    public enum PR_ERROR_TYPE
    {
        [EnumMember] NONE = 0,
        [EnumMember] VALIDATOR = 1,
        [EnumMember] PRINTER = 2,
        [EnumMember] CONNECTION = 4,
        [EnumMember] DATABASE = 8,
        [EnumMember] CERTIFICATE = 16,
        [EnumMember] BLOCKED = 32,
        [EnumMember] PAYMENTS_SENDER = 64,
        [EnumMember] DiskSpace = 128,
        [EnumMember] EncashmentFailed = 256,
        [EnumMember] PrinterError = 512
    }

    /// <summary>
    /// Состояние приёмника платежей.
    /// </summary>
    public enum PrState
    {
        NotInitialized,
        Idle,
        Receiving,
        Validating,
        Closing,
        Error,
        EncashmentFailed,
        /// <summary>
        /// Ready to take a payment: the receiver is idle.
        /// </summary>
        ReadyToWork = Idle,
        /// <summary>
        /// An online check of the requisites is in flight: the receiver is validating.
        /// </summary>
        WaitingForValidationResult = Validating
    }

    [DataContract(Name = "PaymentBatch", Namespace = "")]
    public class PaymentBatch
    {
        [DataMember] public int PaymentBatchId { get; set; }
        [DataMember] public string Name { get; set; }
    }

    [DataContract(Name = "InStartNcpArgs", Namespace = "")]
    public class InStartNcpArgs
    {
        [DataMember] public int PayMethodId { get; set; }
        [DataMember] public decimal PayAmount { get; set; }
        [DataMember] public decimal CommAmount { get; set; }
        [DataMember] public Dictionary<string, object> Props { get; set; }
    }

    [DataContract(Name = "OutStartNcpArgs", Namespace = "")]
    public class OutStartNcpArgs
    {
        [DataMember] public bool Result { get; set; }
        [DataMember] public int NcpId { get; set; }
        [DataMember] public string ClientDisplayMessage { get; set; }
    }

    [DataContract(Name = "InConfirmNcpArgs", Namespace = "")]
    public class InConfirmNcpArgs
    {
        [DataMember] public int NcpId { get; set; }
        [DataMember] public string SmsCode { get; set; }
    }

    [DataContract(Name = "OutConfirmNcpArgs", Namespace = "")]
    public class OutConfirmNcpArgs
    {
        [DataMember] public bool Result { get; set; }
        [DataMember] public string ClientDisplayMessage { get; set; }
    }
}
