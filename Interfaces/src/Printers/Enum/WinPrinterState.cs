/*
 * Windows print queue conditions numbered 1 to 19 (0x13), with no 0 member. The numbers are
 * sequential, not bit flags, so one value holds one condition.
 */
namespace Interfaces.Printers.Enum
{
    public enum WinPrinterState
    {
        Paused = 0x1,
        Error = 0x2,
        PendingDeletion = 0x3,
        PaperJam = 0x4,
        PaperOut = 0x5,
        ManualFeed= 0x6,
        PaperProblem = 0x7,
        Offline = 0x8,
        IOActive = 0x9,
        Busy = 0xA,
        Printing = 0xB,
        OutputBinFull = 0xC,
        NotAvailable = 0xD,
        Waiting = 0xE,
        Processing = 0xF,
        Initialization = 0x10,
        WarmingUp = 0x11,
        TonerLow = 0x12,
        NoToner = 0x13
    }
}
