/*
 * A bus station with its name in the three kiosk languages.
 */
using System.Runtime.Serialization;

namespace Garvifen.Common.BusinessObjects.Tickets.Transport
{
    [DataContract(Name = "Station", Namespace = "")]
    public class Station
    {
        [DataMember] public string Id { get; set; }
        [DataMember] public string NameRu { get; set; }
        [DataMember] public string NameUa { get; set; }
        [DataMember] public string NameEn { get; set; }
    }
}
