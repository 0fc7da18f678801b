/*
 * A utility bill line (a meter or a service) with its parameters; the parameter flagged
 * IsSumToPay, or its Formula over the other parameters, gives the amount.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Garvifen.Common.BusinessObjects.Utilities
{
    [DataContract(Name = "Utility", Namespace = "")]
    public class Utility
    {
        [DataMember] public bool? NeedToPay { get; set; }
        [DataMember] public List<UtilityParameter> Parameters { get; set; }
    }

    [DataContract(Name = "UtilityParameter", Namespace = "")]
    public class UtilityParameter : INotifyPropertyChanged
    {
        private string _value;

        [DataMember] public string Name { get; set; }
        [DataMember] public string Category { get; set; }
        [DataMember] public UtilityParameterTypes Type { get; set; }
        [DataMember] public string Formula { get; set; }
        [DataMember] public bool IsSumToPay { get; set; }
        [DataMember] public bool IsVisible { get; set; }
        [DataMember] public bool IsReadOnly { get; set; }
        [DataMember] public bool IsComplete { get; set; }

        [DataMember]
        public string Value
        {
            get { return _value; }
            set
            {
                if (_value == value) return;
                _value = value;
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("Value"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
