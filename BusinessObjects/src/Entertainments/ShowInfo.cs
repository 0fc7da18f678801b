/*
 * Carries display data for one show: its id, name and description, a poster as a System.Drawing
 * bitmap, and show times kept as a single string. It has no JSON key mapping.
 */
using System.Drawing;
using System.Runtime.Serialization;

namespace Garvifen.Common.BusinessObjects.Entertainments
{
    [DataContract(Name = "ShowInfo", Namespace = "")]
    public class ShowInfo
    {
        [DataMember(EmitDefaultValue = false)]
        public string Id { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Description { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public Bitmap Poster { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string ShowTimes { get; set; }
    }
}
