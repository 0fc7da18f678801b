/*
 * Printer availability: indefinite (0, the default), online (1) or offline (2).
 */
namespace Interfaces.Printers.Enum
{
    public enum PrinterState
    {
        PrinterStateIndefinite = 0x0,
        PrinterStateOnline     = 0x1,
        PrinterStateOffline    = 0x2
    }
}
