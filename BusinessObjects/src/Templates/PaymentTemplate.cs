/*
 * A saved payment template holding payer and recipient details, bank codes, an account, the
 * payment purpose, search keywords, an optional service id, an amount formula with its variable
 * table, and a list of request parameters. The public properties are plain wrappers over private
 * fields, and both serializers work only on those fields: JSON through OptIn with short keys, and
 * XML through DataMember on the fields. A new property therefore reaches neither format unless it,
 * or its field, gets both attributes, as IsPredefined has on itself.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Garvifen.Common.BusinessObjects.Templates
{
    /// <summary>
    /// OptIn makes Newtonsoft skip every member that has no JsonProperty, so Id, Name and the other
    /// wrapper properties are not written a second time.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [DataContract(Name = "PaymentTemplate", Namespace = "")]
    public class PaymentTemplate
    {
        /// <summary>
        /// ID шаблона
        /// </summary>
        public int Id
        {
            get {return _id;}
            set {_id = value;}
        }
        /// <summary>
        /// Наименование шаблона
        /// </summary>
        public string TemplateName
        {
            // TemplateName and Name read and write the same _templateName field, so setting either
            // one changes both.
            get {return _templateName;}
            set {_templateName = value;}
        }
        /// <summary>
        /// Наименование шаблона
        /// </summary>
        public string Name
        {
            get {return _templateName;}
            set {_templateName = value;}
        }
        /// <summary>
        /// ФИО плательщика
        /// </summary>
        public string PayerName
        {
            get {return _payerName;}
            set {_payerName = value;}
        }
        /// <summary>
        /// Наименование получателя платежа. Можно использовать формулу для идентификации.
        /// </summary>
        public string RecipientName
        {
            get {return _recipientName;}
            set {_recipientName = value;}
        }
        /// <summary>
        /// Код ОКПО поставщика
        /// </summary>
        public string RecipientOkpo
        {
            get {return _recipientOkpo;}
            set {_recipientOkpo = value;}
        }
        /// <summary>
        /// Код банка поставщика услуги
        /// </summary>
        public string BankMfo
        {
            get {return _bankMfo;}
            set {_bankMfo = value;}
        }
        /// <summary>
        /// Банковский счет поставщика
        /// </summary>
        public string AccountNumber
        {
            get {return _accountNumber;}
            set {_accountNumber = value;}
        }
        /// <summary>
        /// Назначение платежа
        /// </summary>
        public string TranDest
        {
            get { return _tranDest;}
            set { _tranDest = value;}
        }
        /// <summary>
        /// Параметры (атрибуты) шаблона
        /// </summary>
        public List<PaymentTemplateParams> TemplateParams
        {
            // Returns the list itself, so items a caller adds change the template.
            // DataContractSerializer builds instances without running field initializers, so after
            // XML reading this list is null when the _templateParams element is absent; Newtonsoft
            // runs the constructor, so JSON keeps the empty list.
            get { return _templateParams;}
            set { _templateParams = value;}
        }
        /// <summary>
        /// Ключевые слова для поиска шаблона
        /// </summary>
        public string SearchKeys
        {
            get { return _searchKeys; }
            set { _searchKeys = value; }
        }
        /// <summary>
        /// Признак предопределенного шаблона. Такой шаблон не выводится в каталоге. В списке шаблонах он помечается специальной иконкой.
        /// </summary>
        [JsonProperty("ip")]
        [DataMember(EmitDefaultValue = true)]
        public bool IsPredefined { get; set; }
        /// <summary>
        /// Идентификатор услуги (если шаблон относится к услуге конкретного поставщика)
        /// </summary>
        public int? ServiceId
        {
            // Null means the template is tied to no service; with EmitDefaultValue=true a null is
            // still written to XML as a nil element.
            get { return _serviceId; }
            set { _serviceId = value; }
        }
        /// <summary>
        /// Частная формула для расчета суммы
        /// Можно использовать параметры запроса, выведенные из шаблона (например сумма=50+{###}*{сумма1}).
        /// Параметры из шаблона приоритетнее внешних параметров
        /// </summary>
        /// <example>
        /// <item>1. GetParam(query.HostParam1) - параметр, который содержит запрос хоста</item>
        /// <item>2. Ручной ввод комиссии: IIF(GetRealValue({data.TempDecimalVar1}) = 0,0,GetRealValue({data.TempDecimalVar1})/100)</item>
        /// </example>
        public string AmountFormula
        {
            // Stored as text only; nothing in this class parses or evaluates the formula.
            get { return _amountFormula; }
            set { _amountFormula = value; }
        }
        /// <summary>
        /// Таблица, содержащая пары Текстовая метка - Часть частной формулы для расчета суммы (Ввод/Куда записать/Фронтальное значение/Форматирование...)
        /// </summary>
        public Dictionary<string, string> VariablesData
        {
            // Each key is a text label and each value a piece of the amount formula; the setter
            // replaces the whole dictionary and accepts null.
            get { return variablesData; }
            set { variablesData = value; }
        }

        /// <summary>
        /// Параметры запроса шаблона
        /// </summary>
        [JsonProperty("tp")]
        [DataMember(EmitDefaultValue=false)]
        private List<PaymentTemplateParams> _templateParams = new List<PaymentTemplateParams>();

        #region Поля
        /// <summary>
        /// With the default EmitDefaultValue the id is always written to XML, even when it is 0,
        /// unlike the string fields below.
        /// </summary>
        [DataMember]
        [JsonProperty("i")]
        private int _id;
        /// <summary>
        /// Наименование шаблона
        /// </summary>
        [DataMember(EmitDefaultValue=false)]
        [JsonProperty("n")]
        private string _templateName;
        /// <summary>
        /// ФИО плательщика
        /// </summary>
        [DataMember(EmitDefaultValue=false)]
        [JsonProperty("pn")]
        private string _payerName;
        /// <summary>
        /// Наименование получателя платежа. Можно использовать формулу для идентификации.
        /// </summary>
        [DataMember(EmitDefaultValue=false)]
        [JsonProperty("rn")]
        private string _recipientName;
        /// <summary>
        /// Код ОКПО поставщика
        /// </summary>
        [DataMember(EmitDefaultValue=false)]
        [JsonProperty("ro")]
        private string _recipientOkpo;
        /// <summary>
        /// Код банка поставщика услуги
        /// </summary>
        [DataMember(EmitDefaultValue=false)]
        [JsonProperty("bm")]
        private string _bankMfo;
        /// <summary>
        /// Банковский счет поставщика
        /// </summary>
        [DataMember(EmitDefaultValue=false)]
        [JsonProperty("an")]
        private string _accountNumber;
        /// <summary>
        /// Назначение платежа
        /// </summary>
        [DataMember(EmitDefaultValue=false)]
        [JsonProperty("td")]
        private string _tranDest;
        /// <summary>
        /// Ключевые слова для поиска шаблона
        /// </summary>
        [DataMember(EmitDefaultValue=false)]
        [JsonProperty("sk")]
        private string _searchKeys;
        /// <summary>
        /// Идентификатор услуги (если шаблон относится к услуге конкретного поставщика)
        /// </summary>
        [DataMember(EmitDefaultValue = true)]
        [JsonProperty("si")]
        private int? _serviceId;
        /// <summary>
        /// Частная формула для расчета суммы
        /// </summary>
        [DataMember(EmitDefaultValue = true)]
        [JsonProperty("af")]
        private string _amountFormula;
        /// <summary>
        /// Таблица, содержащая пары Текстовая метка - Часть частной формулы для расчета суммы (Ввод/Куда записать/Фронтальное значение/Форматирование...)
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [JsonProperty("vd")]
        private Dictionary<string, string> variablesData = new Dictionary<string, string>();
        #endregion Поля

        /// <summary>
        /// Представляет объект PaymentTemplate строковым представлением.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Returns the name field directly, so it is null for an unnamed template.
            return _templateName;
        }

        public override int GetHashCode()
        {
            // The hash depends on Id alone: templates with the same Id share a hash, and changing
            // Id after the object is added to a hashed set leaves it in its old bucket.
            return Id.GetHashCode();
        }
    }
}
