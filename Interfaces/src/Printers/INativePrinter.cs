/*
 * Printer driven directly through a port, adding a cut-after-print flag and barcode, bitmap and QR
 * code output.
 */
using System.Drawing;
using Enum= Interfaces.Printers.Enum;

namespace Interfaces.Printers
{
    /// <summary>
    /// Listing IPrinterInfo and the others again, already inherited through IBasePrinter, adds no
    /// members.
    /// </summary>
    public interface INativePrinter : IBasePrinter, IPrinterInfo, IPrinterState, IPrinterEvents, IPrinterFont
    {
        bool IsOpen { get; }
        string PortName { get; set; }
        bool CuttAfterPrint { get; set; }
        void ResetPrintParams();
        void PrintBarcode(string text);
        void PrintImage(Bitmap image);
        void PrintQrCode(string text);
        bool PrinterTextAsImage { get; set; }
    }
}
