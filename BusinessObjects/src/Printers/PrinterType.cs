/*
 * Receipt printer models the settings name by text; WindowsPrinter and WINSPU print through the
 * Windows spooler.
 */
namespace Garvifen.Common.BusinessObjects.Printers
{
    public enum PrinterType
    {
        Unknown,
        WindowsPrinter,
        WINSPU,
        Citizen,
        Custom,
        Epson,
        Fujitsu,
        FujitsuWin32,
        Hwasung,
        Seika,
        Star,
        Swecoin,
        Unisystem,
        Zebra
    }
}
