/*
 * Carriage classes for train tickets; each member carries EnumMember so data contracts serialize
 * it by its name.
 */
using System.Runtime.Serialization;

namespace Garvifen.Common.BusinessObjects.Tickets.UZ
{
    [DataContract(Namespace = "")]
    public enum CarType
    {
        /// <summary>
        /// None is zero, the default value.
        /// </summary>
        [EnumMember]
        None,
        [EnumMember]
        First,
        [EnumMember]
        Second,
        [EnumMember]
        Third,
        [EnumMember]
        Reserved,
        [EnumMember]
        NonReserved,
        [EnumMember]
        Comfortable,
        [EnumMember]
        Platzkart,
        [EnumMember]
        Kype,
        [EnumMember]
        Lux,
        [EnumMember]
        Sit,
        [EnumMember]
        SitVip,
        [EnumMember]
        Shared
    }
}
