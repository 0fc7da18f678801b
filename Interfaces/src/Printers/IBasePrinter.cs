/*
 * Combines printer info, state, events and font settings with the basic operations: open, close,
 * init, identify, print text and cut paper.
 */
using DeviceError = Interfaces.Printers.Enum.ErrorType;
using CoverState = Interfaces.Printers.Enum.CoverState;
using ExtendedPrinterStatus = Interfaces.Printers.Enum.ExtendedPrinterStatus;
using WinPrinterState = Interfaces.Printers.Enum.WinPrinterState;

namespace Interfaces.Printers
{
    public interface IBasePrinter : IPrinterInfo, IPrinterState, IPrinterEvents, IPrinterFont
    {
        void Open();
        void Close();
        void Init();
        bool Identify();
        void PrintText(string text, bool lineFeed = false);
        void FullCuttingPaper();
    }
}
