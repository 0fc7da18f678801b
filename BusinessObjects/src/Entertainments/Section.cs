/*
 * Describes one rectangular section of a hall: its width and height, its offset inside the hall,
 * the zones of seats it contains and its labels. Hall.AvailableTickets reads Zones from every
 * section, so it expects that array to be set. The JSON uses one-letter keys, for example x and y
 * for the offsets.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Garvifen.Common.BusinessObjects.Entertainments
{
    [DataContract(Name="Section", Namespace="")]
    public class Section
    {
        [JsonProperty("i")]
        [DataMember(EmitDefaultValue=false)]
        public string Id { get; set; }
        [JsonProperty("w")]
        [DataMember(EmitDefaultValue=false)]
        public int Width { get; set; }
        [JsonProperty("h")]
        [DataMember(EmitDefaultValue=false)]
        public int Height { get; set; }
        [JsonProperty("x")]
        [DataMember(EmitDefaultValue=false)]
        public int HallOffsetX { get; set; }
        [JsonProperty("y")]
        [DataMember(EmitDefaultValue=false)]
        public int HallOffsetY { get; set; }
        [JsonProperty("z")]
        [DataMember(EmitDefaultValue=false)]
        public Zone[] Zones { get; set; }
        [JsonProperty("l")]
        [DataMember(EmitDefaultValue = false)]
        public Label[] Labels { get; set; }
    }
}
