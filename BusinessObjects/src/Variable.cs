/*
 * A named value of a payment with the kind that decides where it goes: requisites and filters
 * reach the payment's properties, user-entered ones are shown to the customer, internal, hidden
 * and history ones stay with the kiosk. Copies are shallow: the value object is shared.
 */
using System.Runtime.Serialization;

namespace Garvifen.Common.BusinessObjects
{
    [DataContract(Name = "Variable", Namespace = "")]
    public class Variable
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public object Value { get; set; }
        [DataMember]
        public VariableType VarType { get; set; }

        public Variable()
        {
        }

        public Variable(Variable other)
        {
            Name = other.Name;
            Value = other.Value;
            VarType = other.VarType;
        }

        public Variable(string name, object value, VariableType varType)
        {
            Name = name;
            Value = value;
            VarType = varType;
        }

        public override string ToString()
        {
            return string.Format("{0}={1}", Name, Value);
        }
    }

    /// <summary>
    /// Вид переменной платежа.
    /// </summary>
    [DataContract(Namespace = "")]
    public enum VariableType
    {
        [EnumMember] None,
        [EnumMember] Filter,
        [EnumMember] Requisite,
        [EnumMember] Internal,
        [EnumMember] Hidden,
        [EnumMember] History,
        [EnumMember] Memory,
        [EnumMember] Integer,
        /// <summary>
        /// What the customer typed is a requisite: it goes to the server with the payment.
        /// </summary>
        [EnumMember] UserEntered = Requisite,
        /// <summary>
        /// The pages put values the server needs under these names (the address, the end station,
        /// the parking time, the show, the lottery number, the meter readings): requisites too.
        /// They read back from the server's answers as Requisite, which is what is written for them.
        /// </summary>
        [EnumMember] Persistent = Requisite,
        [EnumMember] Service = Requisite,
        [EnumMember] String = Requisite,
        [EnumMember] Text = Requisite,
        [EnumMember] UTF8 = Requisite
    }
}
