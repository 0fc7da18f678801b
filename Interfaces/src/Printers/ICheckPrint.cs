/*
 * Receipt printing onto a list of printers from print data and named string parameters.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Interfaces.Printers
{
    public interface ICheckPrint
    {
        string DigitalSignature { get; }

        /// <summary>
        /// fullCutt is required; useSecondPrinter and isEncashment default to false,
        /// checkPrinterState to true.
        /// </summary>
        void PrintCheck(List<IPrinter> localPrinters, string printData,
            StringDictionary parameters,
            bool fullCutt, bool useSecondPrinter = false, 
            bool checkPrinterState = true, 
            bool isEncashment = false);
    }
}
