using System.Runtime.Serialization;

namespace Garvifen.Common.BusinessObjects.HardwareInfo
{
    /// <summary>
    /// Hardware device info
    /// </summary>
    [DataContract]
    public class HardwareData
    {
        /// <summary>
        /// Device name
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Hardware device type
        /// </summary>
        [DataMember]
        public HardwareType HardwareType { get; set; }

        /// <summary>
        /// The first level sensors of the device. Please not that devices can have subdevices with their own set of sensors. Hence only the first level sensors are returned.
        /// </summary>
        [DataMember]
        public SensorData[] Sensors { get; set; }
    }
}
