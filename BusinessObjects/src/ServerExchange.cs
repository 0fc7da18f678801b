/*
 * What the kiosk and the terminal server exchange besides payments: server commands and their
 * ids, the planned-connect report and its answer, server addresses, the SMTP account for sending
 * logs, the advertising feeds and the online validation request with its result event.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Runtime.Serialization;
using Garvifen.Common.BusinessObjects.HardwareInfo;
using Garvifen.Common.BusinessObjects.NonCashPayments;
using Garvifen.Common.BusinessObjects.Validation;

namespace Garvifen.Common.BusinessObjects
{
    [DataContract(Name = "KioskCommand", Namespace = "")]
    public class KioskCommand
    {
        [DataMember] public long KioskCommandID { get; set; }
        [DataMember] public int KioskID { get; set; }
        /// <summary>
        /// Код команды (KioskCommandType).
        /// </summary>
        [DataMember] public int CommandID { get; set; }
        [DataMember] public string RawArgs { get; set; }
        [DataMember] public string ExtendedData { get; set; }
        [DataMember] public bool? ExecutedSuccess { get; set; }
        [DataMember] public DateTime? ExecutedTime { get; set; }
        [DataMember] public string ErrorMessage { get; set; }
    }

    public enum KioskCommandType
    {
        GetSoftware = 1,
        RestartSoftware,
        RestartOS,
        UpdateServices,
        UpdateUsers,
        UpdateServerSettings,
        UpdatePlayList,
        SendLogsToServer,
        DownloadFilm,
        UpdateAddressTable,
        UpdateStatistic,
        UpdateLanguages,
        ClearCachedRequests,
        UpdateMap,
        UpdateBanners,
        UpdateSurvey,
        RemoteEncashment,
        Shutdown,
        UpdateBillAccepInfos,
        GenerateCertificate,
        ExecuteQuery,
        UpdateSurveyNew,
        UpdateEnableRoute,
        DisableAuthorizationLock,
        UpdateVirtualPortSecurity,
        ReinitializeValidator,
        UpdateKioskConfiguration,
        EnableFirewall
    }

    /// <summary>
    /// Отчёт киоска при плановом выходе на связь.
    /// </summary>
    [DataContract(Name = "PlannedConnectArgs", Namespace = "")]
    public class PlannedConnectArgs
    {
        public PlannedConnectArgs(long lastOpenCassetteId)
        {
            LastOpenCassetteId = lastOpenCassetteId;
        }

        [DataMember] public long LastOpenCassetteId { get; set; }
        [DataMember] public DateTime KioskTimeUtc { get; set; }
        [DataMember] public HardwareData[] ComputerInfo { get; set; }
        [DataMember] public DateTime LastTouchDate { get; set; }
        [DataMember] public string MachineName { get; set; }
        [DataMember] public string UserId { get; set; }
        [DataMember] public int SignalQuality { get; set; }
        [DataMember] public int ModemSignalQuality { get; set; }
        [DataMember] public string Balance { get; set; }
        [DataMember] public string CellData { get; set; }
        [DataMember] public PR_ERROR_TYPE ErrorType { get; set; }
    }

    [DataContract(Name = "PlannedConnectResult", Namespace = "")]
    public class PlannedConnectResult
    {
        [DataMember] public bool AllowReceivePayments { get; set; }
        [DataMember] public string AllowReceivePaymentsDescrition { get; set; }
        [DataMember] public int CommandsCount { get; set; }
    }

    /// <summary>
    /// Адрес одного из сервисов сервера.
    /// </summary>
    [DataContract(Name = "Address", Namespace = "")]
    public class Address
    {
        public Address(Uri uri)
        {
            Uri = uri;
        }

        public Address(long id, string name, string uri, ServiceTypes type, bool? reachable, string dnsIdentity, int priority)
        {
            Id = id;
            Name = name;
            Uri = new Uri(uri);
            Type = type;
            Reachable = reachable;
            DnsIdentity = dnsIdentity;
            Priority = priority;
        }

        [DataMember] public long Id { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public Uri Uri { get; set; }
        [DataMember] public ServiceTypes Type { get; set; }
        [DataMember] public bool? Reachable { get; set; }
        [DataMember] public string DnsIdentity { get; set; }
        [DataMember] public int Priority { get; set; }
    }

    [DataContract(Namespace = "")]
    public enum ServiceTypes
    {
        [EnumMember] TerminalService = 1,
        [EnumMember] EventsService,
        [EnumMember] PaymentsService,
        [EnumMember] UpdatesService,
        [EnumMember] BNCService
    }

    [DataContract(Name = "SmtpSettings", Namespace = "")]
    public class SmtpSettings
    {
        [DataMember] public string Host { get; set; }
        [DataMember] public int Port { get; set; }
        [DataMember] public bool Ssl { get; set; }
        [DataMember] public string Username { get; set; }
        [DataMember] public string Password { get; set; }
    }

    [DataContract(Name = "BigmirCurrencyRate", Namespace = "")]
    public class BigmirCurrencyRate
    {
        [DataMember] public DateTime Date { get; set; }
        [DataMember] public int CurrencyId { get; set; }
        [DataMember] public string CurrencyName { get; set; }
        [DataMember] public decimal Nbu { get; set; }
        [DataMember] public decimal NbuDynamic { get; set; }
        [DataMember] public decimal CashBuy { get; set; }
        [DataMember] public decimal CashBuyDynamic { get; set; }
        [DataMember] public decimal CashSale { get; set; }
        [DataMember] public decimal CashSaleDynamic { get; set; }
    }

    [DataContract(Name = "BigmirNews", Namespace = "")]
    public class BigmirNews
    {
        [DataMember] public string CategoryName { get; set; }
        [DataMember] public string NewsText { get; set; }
    }

    [DataContract(Name = "BigmirWeather", Namespace = "")]
    public class BigmirWeather
    {
        [DataMember] public DateTime Date { get; set; }
        [DataMember] public int WeatherTypeId { get; set; }
        [DataMember] public string WeatherTypeDescr { get; set; }
        [DataMember] public string CityName { get; set; }
        [DataMember] public int TempNight { get; set; }
        [DataMember] public int TempDay { get; set; }
    }

    /// <summary>
    /// Запрос онлайн-проверки реквизитов; свойства услуги передаются словарём.
    /// </summary>
    [DataContract(Name = "InValidateArgs", Namespace = "")]
    public class InValidateArgs
    {
        [DataMember(Name = "Props")]
        private Dictionary<string, string> props = new Dictionary<string, string>();

        public InValidateArgs(long kioskLockId, int serviceId, StringDictionary props, string requestType, string currentLanguage)
        {
            KioskLockId = kioskLockId;
            ServiceID = serviceId;
            RequestType = requestType;
            CurrentLanguage = currentLanguage;
            if (props != null)
                foreach (string key in props.Keys) this.props[key] = props[key];
        }

        [DataMember] public long KioskLockId { get; set; }
        [DataMember] public int ServiceID { get; set; }
        [DataMember] public string RequestType { get; set; }
        [DataMember] public string CurrentLanguage { get; set; }

        /// <summary>
        /// Копия свойств; ключи StringDictionary хранятся в нижнем регистре.
        /// </summary>
        public StringDictionary Props
        {
            get
            {
                var result = new StringDictionary();
                if (props != null)
                    foreach (var pair in props) result[pair.Key] = pair.Value;
                return result;
            }
        }
    }

    public class ValidationEventArgs : EventArgs
    {
        public ValidationEventArgs(OutValidateArgs outValidateArgs, ValidationParam validationParameters)
        {
            OutValidateArgs = outValidateArgs;
            ValidationParameters = validationParameters;
        }

        public OutValidateArgs OutValidateArgs { get; private set; }
        public ValidationParam ValidationParameters { get; private set; }

        /// <summary>
        /// Без ответа сервера проверка считается неуспешной.
        /// </summary>
        public bool ValidateResult
        {
            get { return OutValidateArgs != null && OutValidateArgs.ValidateResult; }
        }

        public string ValidateMessage
        {
            get { return OutValidateArgs != null ? OutValidateArgs.ValidateMessage : null; }
        }

        public List<Variable> Vars
        {
            get { return OutValidateArgs != null ? OutValidateArgs.Vars : null; }
        }
    }
}
