/*
 * Basic printer status numbered 1 to 7; with no 0 member, the default value matches no name.
 */
namespace Interfaces.Printers.Enum
{
    public enum PrinterStatus
    {
        Other = 0x00000001,
        Unknown = 0x00000002,
        Idle = 0x00000003,
        Printing = 0x00000004,
        Warmup = 0x00000005,
        StoppedPrinting = 0x00000006,
        Offline = 0x00000007
    }
}
