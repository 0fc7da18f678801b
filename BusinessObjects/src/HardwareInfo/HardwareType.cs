/*
 * Kinds of hardware and sensors the kiosk reports in its planned-connect snapshot; they follow
 * the kinds of the hardware-monitor library by name, so values convert between them.
 */
namespace Garvifen.Common.BusinessObjects.HardwareInfo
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
}
