/*
 * Searches for printers, returning them as a sequence, and raises SearchEnded.
 */
using System;
using System.Collections.Generic;

namespace Interfaces.Printers
{
    public interface IPrinterFactory
    {
        event EventHandler SearchEnded;
        IEnumerable<IPrinter> SearchPrinters();
    }
}
