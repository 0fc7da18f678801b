/*
 * Describes a hall's seating plan: its overall width and height, the default size and font size of
 * a seat, and an array of sections that each hold zones of seats. Short JsonProperty keys keep the
 * JSON compact. EmitDefaultValue=false leaves zero and null members out of the XML.
 */
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Garvifen.Common.BusinessObjects.Entertainments
{
    [DataContract(Name="Hall", Namespace="")]
    public class Hall
    {
        [JsonProperty("t")]
        [DataMember(EmitDefaultValue = false)]
        public HallTypes HallType { get; set; }
        [JsonProperty("w")]
        [DataMember(EmitDefaultValue = false)]
        public int Width { get; set; }
        [JsonProperty("h")]
        [DataMember(EmitDefaultValue = false)]
        public int Height { get; set; }
        [JsonProperty("d")]
        [DataMember(EmitDefaultValue = false)]
        public string Description { get; set; }
        [JsonProperty("s")]
        [DataMember(EmitDefaultValue = false)]
        public Section[] Sections { get; set; }
        [JsonProperty("ph")]
        [DataMember(EmitDefaultValue = false)]
        public int PlaceHeight { get; set; }
        [JsonProperty("pw")]
        [DataMember(EmitDefaultValue = false)]
        public int PlaceWidth { get; set; }
        [JsonProperty("pfs")]
        [DataMember(EmitDefaultValue = false)]
        public int PlaceFontSize { get; set; }

        /// <summary>
        /// Кол-во доступных билетов на все сидения зала.
        /// </summary>
        public int AvailableTickets
        {
            get
            {
                // Sums TicketAvail over every zone of every section and counts a zone with no
                // value as 0, so zones holding 10, null and 5 give 15. Sections and every
                // section's Zones must be non-null.
                return Sections.Sum(section => section.Zones.Sum(zone => zone.TicketAvail.GetValueOrDefault()));
            }
        }
    }
}
