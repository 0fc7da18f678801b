/*
 * A printer installed in Windows: driver, name, port, several status views, and its
 * System.Printing queue and default ticket. Every member has a setter as well as a getter.
 */
using System.Printing;
using ErrorState = Interfaces.Printers.Enum.ErrorState;
using ExtendedPrinterStatus = Interfaces.Printers.Enum.ExtendedPrinterStatus;
using PrinterStatus = Interfaces.Printers.Enum.PrinterStatus;
using WinPrinterState = Interfaces.Printers.Enum.WinPrinterState;

namespace Interfaces.Printers
{
    public interface IInstalledPrinter
    {
        string DriverName { get; set; }
        string Name { get; set; }
        string PortName { get; set; }
        /// <summary>
        /// Status comes in several views: WinPrinterState here, then ExtendedPrinterStatus,
        /// ErrorState, IsOffline, the Status string and PrinterStatus below.
        /// </summary>
        WinPrinterState PrinterState { get; set; }
        ExtendedPrinterStatus ExtendedPrinterStatus { get; set; }
        ErrorState ErrorState { get; set; }
        bool IsOffline { get; set; }
        string Status { get; set; }
        int ClientPrintSchemaVersion { get; set; }
        PrintTicket DefaultPrintTicket { get; set; }
        PrintQueue PrintQueue { get; set; }
        PrinterStatus PrinterStatus { get; set; }
    }
}
