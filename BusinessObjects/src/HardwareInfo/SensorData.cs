using System.Runtime.Serialization;

namespace Garvifen.Common.BusinessObjects.HardwareInfo
{
    /// <summary>
    /// Sensor info
    /// </summary>
    [DataContract]
    public class SensorData
    {
        /// <summary>
        /// Sensor type (Temperature, Clock, Fan, Voltage)
        /// </summary>
        [DataMember]
        public SensorType SensorType { get; set; }

        /// <summary>
        /// Sensor name
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Current sensor value
        /// </summary>
        [DataMember]
        public float? Value { get; set; }

        /// <summary>
        /// Min sensor value regarding to the current workload
        /// </summary>
        [DataMember]
        public float? Min { get; set; }

        /// <summary>
        /// Max sensor value regarding to the current workload
        /// </summary>
        [DataMember]
        public float? Max { get; set; }
    }
}
