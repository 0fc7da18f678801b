/*
 * A printer installed in Windows, as the service menu lists them. GetList reads every printer WMI
 * knows (Win32_Printer, whose state, status and error numbers are the ones the enums hold) and adds
 * the print queue of the local print server with its default ticket.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Printing;
using Interfaces.Printers;
using Interfaces.Printers.Enum;

namespace Printers.Other
{
    public class InstalledPrinter : IInstalledPrinter
    {
        public string DriverName { get; set; }
        public string Name { get; set; }
        public string PortName { get; set; }
        public WinPrinterState PrinterState { get; set; }
        public ExtendedPrinterStatus ExtendedPrinterStatus { get; set; }
        public ErrorState ErrorState { get; set; }
        public bool IsOffline { get; set; }
        public string Status { get; set; }
        public int ClientPrintSchemaVersion { get; set; }
        public PrintTicket DefaultPrintTicket { get; set; }
        public PrintQueue PrintQueue { get; set; }
        public PrinterStatus PrinterStatus { get; set; }

        /// <summary>
        /// Список установленных принтеров
        /// </summary>
        public static List<IInstalledPrinter> GetList()
        {
            var result = new List<IInstalledPrinter>();
            using (var server = new LocalPrintServer())
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Printer"))
            {
                foreach (ManagementBaseObject printer in searcher.Get())
                {
                    var name = (string)printer["Name"];
                    var queue = server.GetPrintQueue(name);
                    result.Add(new InstalledPrinter
                    {
                        DriverName = (string)printer["DriverName"],
                        Name = name,
                        PortName = (string)printer["PortName"],
                        PrinterState = (WinPrinterState)Convert.ToInt32(printer["PrinterState"]),
                        ExtendedPrinterStatus = (ExtendedPrinterStatus)Convert.ToInt32(printer["ExtendedPrinterStatus"]),
                        ErrorState = (ErrorState)Convert.ToInt32(printer["DetectedErrorState"]),
                        IsOffline = Convert.ToBoolean(printer["WorkOffline"]),
                        Status = (string)printer["Status"],
                        PrinterStatus = (PrinterStatus)Convert.ToInt32(printer["PrinterStatus"]),
                        PrintQueue = queue,
                        ClientPrintSchemaVersion = queue.ClientPrintSchemaVersion,
                        DefaultPrintTicket = queue.DefaultPrintTicket
                    });
                }
            }
            return result;
        }
    }
}
