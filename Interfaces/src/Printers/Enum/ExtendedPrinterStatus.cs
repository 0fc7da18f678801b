/*
 * Detailed printer status numbered 1 to 18 (0x12), with no 0 member, so the default value matches
 * no name. Values 1 to 7 use the same numbers as PrinterStatus, though WarmingUp is spelled Warmup
 * there.
 */
namespace Interfaces.Printers.Enum
{
    public enum ExtendedPrinterStatus
    {
        Other = 0x00000001,
        Unknown = 0x00000002,
        Idle = 0x00000003,
        Printing = 0x00000004,
        WarmingUp = 0x00000005,
        StoppedPrinting = 0x00000006,
        Offline = 0x00000007,
        Paused = 0x00000008,
        Error = 0x00000009,
        Busy = 0x0000000A,
        NotAvailable = 0x0000000B,
        Waiting = 0x0000000C,
        Processing = 0x0000000D,
        Initialization = 0x0000000E,
        PowerSave = 0x0000000F,
        PendingDeletion = 0x00000010,
        IOActive = 0x00000011,
        ManualFeed = 0x00000012
    }
}
