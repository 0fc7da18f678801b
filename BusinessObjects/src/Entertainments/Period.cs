/*
 * A named show period with start and end times and the entertainments it offers, serialized by
 * data contract under its plain property names.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Garvifen.Common.BusinessObjects.Entertainments
{
    [DataContract(Name="Period", Namespace="")]
    public class Period
    {
        /// <summary>
        /// Название сеанса.
        /// </summary>
        [DataMember(EmitDefaultValue=false)]
        public string Description { get; set; }
        /// <summary>
        /// Время начала сеанса.
        /// </summary>
        [DataMember(EmitDefaultValue=false)]
        public DateTime StartDate { get; set; }
        /// <summary>
        /// Время окончания сеанса.
        /// </summary>
        [DataMember(EmitDefaultValue=false)]
        public DateTime EndDate { get; set; }

        [DataMember(EmitDefaultValue=false)]
        public Entertainment[] Entertainments { get; set; }

        public override string ToString()
        {
            // Gives the description and the number of entertainments, or 0 when the array is null,
            // for example "Evening - 3".
            return string.Format("{0} - {1}", Description, Entertainments != null ? Entertainments.Count() : 0);
        }
    }
}
