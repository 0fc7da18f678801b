/*
 * The service catalogue as the server sends it and the database keeps it: a ServiceInfo wraps
 * either a payable Service or a menu ButtonInfo, with the fee rules that apply to the service.
 * Service carries its provider, group, currency, language texts and page parameters.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Garvifen.Common.BusinessObjects
{
    [DataContract(Name = "ServiceInfo", Namespace = "")]
    public class ServiceInfo
    {
        public ServiceInfo()
        {
            PayCommissions = new List<Commission>();
        }

        [DataMember(EmitDefaultValue = false)] public Service Service { get; set; }
        [DataMember(EmitDefaultValue = false)] public ButtonInfo ButtonInfo { get; set; }
        [DataMember] public List<Commission> PayCommissions { get; set; }
        [DataMember] public bool IsNewService { get; set; }
        [DataMember] public int PaymentCount { get; set; }

        /// <summary>
        /// Имя услуги, а для кнопки - имя кнопки.
        /// </summary>
        public string Name
        {
            get
            {
                if (Service != null) return Service.ServiceName;
                return ButtonInfo != null ? ButtonInfo.Name : null;
            }
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (PayCommissions == null) PayCommissions = new List<Commission>();
        }
    }

    [DataContract(Name = "Service", Namespace = "")]
    public class Service
    {
        [DataMember] public int ServiceID { get; set; }
        [DataMember] public string ServiceName { get; set; }
        [DataMember] public string ServiceDescription { get; set; }
        [DataMember] public decimal? PayMin { get; set; }
        [DataMember] public decimal? PayMax { get; set; }
        [DataMember] public string CheckTemplate { get; set; }
        [DataMember] public string ProblemCheckTepmlate { get; set; }
        [DataMember] public bool OnlineValidation { get; set; }
        [DataMember] public int? FirstBill { get; set; }
        [DataMember] public bool Activated { get; set; }
        [DataMember] public bool? IntegrityData { get; set; }
        [DataMember] public int? GroupPriority { get; set; }
        [DataMember] public int? Importance { get; set; }
        [DataMember] public string SearchKeys { get; set; }
        [DataMember] public int? ParentButtonId { get; set; }
        [DataMember] public Provider Provider { get; set; }
        [DataMember] public ServicesGroup ServicesGroup { get; set; }
        [DataMember] public Currency Currency { get; set; }
        [DataMember] public List<ServicePageLangParam> Language { get; set; }
        [DataMember] public List<ServicePageParam> ServiceParams { get; set; }
    }

    /// <summary>
    /// Параметр страницы услуги (строка SERVICE_PARAMS).
    /// </summary>
    [DataContract(Name = "ServicePageParam", Namespace = "")]
    public class ServicePageParam
    {
        [DataMember] public int PageParamId { get; set; }
        [DataMember] public string ParamSubitem { get; set; }
        [DataMember] public int? ParentPageParamId { get; set; }
        [DataMember] public int PageParamType { get; set; }
        [DataMember] public string PageParamName { get; set; }
        [DataMember] public string VarcharValue { get; set; }
        [DataMember] public decimal? NumberValue { get; set; }
        [DataMember] public Multimedia Multimedia { get; set; }
    }

    /// <summary>
    /// Текст словаря языка; LangServID задаёт услугу, к которой текст относится.
    /// </summary>
    [DataContract(Name = "ServicePageLangParam", Namespace = "")]
    public class ServicePageLangParam
    {
        [DataMember] public int LangID { get; set; }
        [DataMember] public int LangDictID { get; set; }
        [DataMember] public int? LangServID { get; set; }
        [DataMember] public string SubItem { get; set; }
        [DataMember] public string Value { get; set; }
    }

    [DataContract(Name = "Provider", Namespace = "")]
    public class Provider
    {
        [DataMember] public int ProviderID { get; set; }
        [DataMember] public string ProviderName { get; set; }
        [DataMember] public string ProviderDescription { get; set; }
    }

    [DataContract(Name = "Currency", Namespace = "")]
    public class Currency
    {
        [DataMember] public int CurrencyID { get; set; }
        [DataMember] public string CurrencyName { get; set; }
        [DataMember] public string CurrencyShortName { get; set; }
    }

    [DataContract(Name = "ServicesGroup", Namespace = "")]
    public class ServicesGroup
    {
        /// <summary>
        /// Группа верхнего уровня, в которой показываются все остальные группы.
        /// </summary>
        public static readonly ServicesGroup TopGroup = new ServicesGroup(-1, null, null);

        public ServicesGroup()
        {
        }

        public ServicesGroup(int groupId, string groupName, string groupDescription)
        {
            GroupID = groupId;
            GroupName = groupName;
            GroupDescription = groupDescription;
        }

        [DataMember] public int GroupID { get; set; }
        [DataMember] public string GroupName { get; set; }
        [DataMember] public string GroupDescription { get; set; }
    }

    [DataContract(Name = "ButtonInfo", Namespace = "")]
    public class ButtonInfo
    {
        [DataMember] public int ID { get; set; }
        [DataMember] public decimal GroupId { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public int TypeID { get; set; }
        [DataMember] public bool Activated { get; set; }
        [DataMember] public int? ParentButtonId { get; set; }
        [DataMember] public Multimedia UniversalImage { get; set; }
    }

    /// <summary>
    /// Вид кнопки меню (ButtonInfo.TypeID).
    /// </summary>
    [DataContract(Namespace = "")]
    public enum ButtonType
    {
        [EnumMember] List = 1,
        [EnumMember] FilteredList = 2,
        [EnumMember] Group = 3,
        [EnumMember] EMetik = 4,
        [EnumMember] ClientBank = 6
    }

    public enum ServiceStatus
    {
        Activated,
        Expired,
        /// <summary>
        /// The pages ask for a service that can be paid under these names: an activated one.
        /// </summary>
        Standard = Activated,
        Enabled = Activated
    }

    [DataContract(Name = "ServiceInfoHash", Namespace = "")]
    public class ServiceInfoHash
    {
        [DataMember] public int ServiceId { get; set; }
        [DataMember] public string ServiceHash { get; set; }
    }

    /// <summary>
    /// Реквизит, показываемый клиенту и печатаемый в чеке.
    /// </summary>
    public class ServiceDisplayRequisite
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public bool IsUid { get; set; }
    }

    [DataContract(Name = "ServiceParameters", Namespace = "")]
    public class ServiceParameters
    {
        [DataMember] public int ServiceId { get; set; }
        [DataMember] public Dictionary<string, string> Parameters { get; set; }
    }

    [DataContract(Name = "ServiceForTerminalPayment", Namespace = "")]
    public class ServiceForTerminalPayment
    {
        [DataMember] public int ServiceId { get; set; }
        [DataMember] public string ServiceName { get; set; }
    }

    /// <summary>
    /// Товар из ответа сервиса: услуга, сумма к оплате и её переменные и свойства.
    /// </summary>
    public class Product
    {
        public int ServiceId { get; set; }
        public decimal Amount { get; set; }
        public List<Variable> Variables { get; set; }
        public string Properties { get; set; }
    }

    /// <summary>
    /// Вариант автодополнения с сервера с названием на трёх языках.
    /// </summary>
    public class AutoCompleteValues
    {
        public string Id { get; set; }
        public string NameUa { get; set; }
        public string NameRu { get; set; }
        public string NameEn { get; set; }
    }

    /// <summary>
    /// Сохранённый клиентом шаблон платежа клиент-банка.
    /// </summary>
    public class BnkServiceTemplate
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int ServiceId { get; set; }
        public string Properties { get; set; }
    }
}
