/*
 * Lists installed printers as a List of IInstalledPrinter.
 */
using System.Collections.Generic;

namespace Interfaces.Printers
{
    public interface IInstalledPrinterProvider
    {
        List<IInstalledPrinter> AvailablePrinters { get; }
    }
}
