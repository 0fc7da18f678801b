/*
 * Printer error bits that combine: 0x5 means AutoCutter and Unrecoverable, and 0 means no bit set.
 */
namespace Interfaces.Printers.Enum
{
    [System.Flags]
    public enum ErrorType
    {
        ErrorTypeIndefinite    = 0x00000000,
        ErrorTypeAutoCutter    = 0x00000001,
        ErrorTypePresenter     = 0x00000002,
        ErrorTypeUnrecoverable = 0x00000004,
        ErrorTypeAutoRecovery  = 0x00000008,
        Mechanical             = 0x00000010
    }
}
