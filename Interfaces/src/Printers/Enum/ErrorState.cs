/*
 * Windows printer error conditions, numbered from Unknown at 0 to None at 12, used by
 * IInstalledPrinter.
 */
namespace Interfaces.Printers.Enum
{
    [System.Flags]
    public enum ErrorState
    {
        Unknown = 0,
        Other = 1,
        NoError = 2,
        LowPaper = 3,
        NoPaper = 4,
        LowToner = 5,
        NoToner = 6,
        DoorOpen = 7,
        Jammed = 8,
        Offline = 9,
        ServiceRequested = 10,
        OutputBinFull = 11,
        None = 12
    }
}
