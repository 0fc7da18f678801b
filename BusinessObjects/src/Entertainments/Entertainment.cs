/*
 * One session of a show in a period, the hall kind it plays in, a seat of a zone and a text label
 * drawn on a section, serialized like Zone and Section.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Garvifen.Common.BusinessObjects.Entertainments
{
    [DataContract(Name = "Entertainment", Namespace = "")]
    public class Entertainment
    {
        [DataMember(EmitDefaultValue = false)]
        public string Id { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string StartDateDesc { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime SellValidTill { get; set; }
    }

    public enum HallTypes
    {
        WithSeats,
        WithoutSeats
    }

    [DataContract(Name = "Seat", Namespace = "")]
    public class Seat
    {
        [JsonProperty("i")]
        [DataMember(EmitDefaultValue = false)]
        public string Id { get; set; }
        [JsonProperty("r")]
        [DataMember(EmitDefaultValue = false)]
        public string Row { get; set; }
        [JsonProperty("n")]
        [DataMember(EmitDefaultValue = false)]
        public string Number { get; set; }
        [JsonProperty("x")]
        [DataMember(EmitDefaultValue = false)]
        public int X { get; set; }
        [JsonProperty("y")]
        [DataMember(EmitDefaultValue = false)]
        public int Y { get; set; }

        /// <summary>
        /// The seat as the customer and the server read it in a list of seats: its row and number,
        /// for example "5-12".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}-{1}", Row, Number);
        }
    }

    [DataContract(Name = "Label", Namespace = "")]
    public class Label
    {
        [JsonProperty("t")]
        [DataMember(EmitDefaultValue = false)]
        public string Text { get; set; }
        [JsonProperty("x")]
        [DataMember(EmitDefaultValue = false)]
        public int X { get; set; }
        [JsonProperty("y")]
        [DataMember(EmitDefaultValue = false)]
        public int Y { get; set; }
    }
}
