/*
 * Stand-in for the hardware-monitor library (OpenHardwareMonitor.Hardware), which reads sensors
 * through a kernel driver and has no served package: only the members the kiosk calls. The
 * computer it opens reports no hardware, so the kiosk's status report carries an empty hardware
 * snapshot. The kinds follow the kiosk's own HardwareInfo enums member for member.
 */
using System.Collections.Generic;

namespace OpenHardwareMonitor.Hardware
{
    public enum HardwareType
    {
        Mainboard,
        SuperIO,
        CPU,
        RAM,
        GpuNvidia,
        GpuAti,
        TBalancer,
        Heatmaster,
        HDD
    }

    public enum SensorType
    {
        Voltage,
        Clock,
        Temperature,
        Load,
        Fan,
        Flow,
        Control,
        Level,
        Factor,
        Power,
        Data,
        SmallData
    }

    public interface IVisitor
    {
        void VisitComputer(IComputer computer);
        void VisitHardware(IHardware hardware);
        void VisitSensor(ISensor sensor);
        void VisitParameter(IParameter parameter);
    }

    public interface IComputer
    {
        void Traverse(IVisitor visitor);
    }

    public interface IHardware
    {
        string Name { get; }
        HardwareType HardwareType { get; }
        IHardware[] SubHardware { get; }
        ISensor[] Sensors { get; }
        void Update();
        void Accept(IVisitor visitor);
    }

    public interface ISensor
    {
        string Name { get; }
        SensorType SensorType { get; }
        float? Value { get; }
        float? Min { get; }
        float? Max { get; }
    }

    public interface IParameter
    {
    }

    public class Computer : IComputer
    {
        private readonly List<IHardware> hardware = new List<IHardware>();

        public bool CPUEnabled { get; set; }
        public bool GPUEnabled { get; set; }
        public bool MainboardEnabled { get; set; }
        public bool RAMEnabled { get; set; }
        public bool FanControllerEnabled { get; set; }
        public bool HDDEnabled { get; set; }

        public IHardware[] Hardware
        {
            get { return hardware.ToArray(); }
        }

        /// <summary>
        /// Looks for hardware; the stand-in finds none.
        /// </summary>
        public void Open()
        {
        }

        public void Accept(IVisitor visitor)
        {
            visitor.VisitComputer(this);
        }

        public void Traverse(IVisitor visitor)
        {
            foreach (IHardware item in hardware)
                item.Accept(visitor);
        }
    }
}
