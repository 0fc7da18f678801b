/*
 * A priced group of seats within a section, with its seat colour, ticket price, count of available
 * tickets and an availability text, using compact JSON keys in the same way as Section.
 */
using System.Runtime.Serialization;
using System.Windows.Media;
using Newtonsoft.Json;

namespace Garvifen.Common.BusinessObjects.Entertainments
{
    [DataContract(Name="Zone", Namespace="")]
    public class Zone
    {
        [JsonProperty("i")]
        [DataMember(EmitDefaultValue=false)]
        public string Id { get; set; }
        [JsonProperty("d")]
        [DataMember(EmitDefaultValue = false)]
        public string Description { get; set; }
        [JsonProperty("sc")]
        [DataMember(EmitDefaultValue = false)]
        public Color SeatsColor { get; set; }
        [JsonProperty("tp")]
        [DataMember(EmitDefaultValue = false)]
        public decimal TicketPrice { get; set; }
        [JsonProperty("ta")]
        [DataMember(EmitDefaultValue = false)]
        public int? TicketAvail { get; set; }
        [JsonProperty("tad")]
        [DataMember(EmitDefaultValue = false)]
        public string TicketAvailDesc { get; set; }
        [JsonProperty("s")]
        [DataMember(EmitDefaultValue = false)]
        public Seat[] Seats { get; set; }
        /// <summary>
        /// Shows the description when the price is 0, and otherwise the price with no decimals in
        /// the current culture, so 1500.75 gives "1,501" under en-US. It is not a data member.
        /// </summary>
        public string Info { get { return TicketPrice == 0 ? Description : TicketPrice.ToString("N0"); } }
    }
}
