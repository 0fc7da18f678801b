/*
 * Printer driven through the Windows print system, adding only a settable UseCommands flag to the
 * base printer members.
 */
using System;
using System.Printing;
using CoverState = Interfaces.Printers.Enum.CoverState;
using ErrorState = Interfaces.Printers.Enum.ErrorState;
using ExtendedPrinterStatus = Interfaces.Printers.Enum.ExtendedPrinterStatus;
using PrinterStatus = Interfaces.Printers.Enum.PrinterStatus;
using WinPrinterState = Interfaces.Printers.Enum.WinPrinterState;
using PrinterState = Interfaces.Printers.Enum.PrinterState;

namespace Interfaces.Printers
{
    /// <summary>
    /// Listing IPrinterInfo, IPrinterState, IPrinterEvents and IPrinterFont again, already
    /// inherited through IBasePrinter, adds no members.
    /// </summary>
    public interface IWindowsPrinter : IBasePrinter, IPrinterInfo, IPrinterState, IPrinterEvents, IPrinterFont
    {
        bool UseCommands { get; set; }
    }
}
