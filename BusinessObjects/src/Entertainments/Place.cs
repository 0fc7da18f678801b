/*
 * Holds the name, location, contact phones and extra comment text of a point as plain string
 * properties with no logic of their own; each property carries a DataMember attribute with
 * EmitDefaultValue=false.
 */
using System.Runtime.Serialization;

namespace Garvifen.Common.BusinessObjects.Entertainments
{
    public class Place
    {
        /// <summary>
        /// Наименование точки. 
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }
        /// <summary>
        /// Местоположение точки. 
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Location { get; set; }
        /// <summary>
        /// Контактные телефоны. 
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Contacts { get; set; }
        /// <summary>
        /// Дополнительная информация. 
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Comment { get; set; }
    }
}
