/*
 * Printer cover closed (0) or open (1); closed is the default value.
 */
namespace Interfaces.Printers.Enum
{
    public enum CoverState
    {
        CoverStateClose = 0x0,
        CoverStateOpen  = 0x1
    }
}
