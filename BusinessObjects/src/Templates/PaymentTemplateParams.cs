/*
 * One request parameter of a payment template: its name and value, with the same short JSON keys
 * and field data members as PaymentTemplate.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Garvifen.Common.BusinessObjects.Templates
{
    [JsonObject(MemberSerialization.OptIn)]
    [DataContract(Name = "PaymentTemplateParams", Namespace = "")]
    public class PaymentTemplateParams
    {
        [JsonProperty("n")]
        [DataMember(EmitDefaultValue = false)]
        private string _paramName;

        [JsonProperty("v")]
        [DataMember(EmitDefaultValue = false)]
        private string _paramValue;

        public string ParamName
        {
            get { return _paramName; }
            set { _paramName = value; }
        }

        public string ParamValue
        {
            get { return _paramValue; }
            set { _paramValue = value; }
        }
    }
}
