/*
 * Printer notifications for state, cover, paper sensor, paper feed and errors, plus CallEvents and
 * a settable flag for the state-changed event.
 */
using System;

namespace Interfaces.Printers
{
    public interface IPrinterEvents
    {
        event EventHandler PrinterStateChanged;
        event EventHandler CoverStateChanged;
        event EventHandler PaperSensorStateChanged;
        event EventHandler PaperFeed;
        event EventHandler Error;
        void CallEvents();
        bool CallPrinterStateChangedEvent { get; set; }
    }
}
