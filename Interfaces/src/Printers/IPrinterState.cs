/*
 * Printer condition: overall state, error flags, paper sensor and cover, their text descriptions,
 * and a call that takes a new state.
 */
using System;
using DeviceError = Interfaces.Printers.Enum.ErrorType;
using CoverState = Interfaces.Printers.Enum.CoverState;
using PaperSensorState = Interfaces.Printers.Enum.PaperSensorState;
using PrinterState = Interfaces.Printers.Enum.PrinterState;

namespace Interfaces.Printers
{
    /// <summary>
    /// Inherits IPrinterEvents, so every state source also offers the change events.
    /// </summary>
    public interface IPrinterState:IPrinterEvents
    {
        PrinterState PrinterState { get; }
        DeviceError ErrorType { get; }
        PaperSensorState PaperSensorState { get; }
        CoverState CoverState { get; }
        String PrinterStateDesc { get; }
        String ErrorTypeDescription { get; }
        bool CheckStatus { get; set; }
        /// <summary>
        /// Receives the new PrinterState as an argument.
        /// </summary>
        void RefreshPrinterState(PrinterState state);
    }
}
