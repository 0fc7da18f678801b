/*
 * A printer of the Windows spooler, found by its name. Text and, with UseCommands, the ESC/POS
 * commands are gathered and handed to the spooler as one RAW document at the end of a receipt
 * (ResetPrintParams) and at every cut; without UseCommands the printer gets the text alone, as a
 * text-only driver prints it. Runs on Windows only (winspool.drv).
 */
using System;
using System.ComponentModel;
using System.IO;
using Garvifen.Common.BusinessObjects.Printers;
using Interfaces.Printers;
using Printers.Other;
using Printers.PrinterTypes;

namespace Printers.Printers.WindowsPrinter
{
    public class WindowsPrinter : EscPosPrinter, IWindowsPrinter
    {
        public WindowsPrinter(string name)
            : base(null, PrinterType.WindowsPrinter)
        {
            Name = name;
        }

        /// <summary>
        /// Передавать принтеру команды ESC/POS, а не только текст
        /// </summary>
        public bool UseCommands { get; set; }

        protected override IPrinterPort CreatePort()
        {
            return new SpoolerPort { PortName = Name };
        }

        protected override void Command(byte[] command, params byte[] data)
        {
            if (UseCommands)
                base.Command(command, data);
        }

        public override void ResetPrintParams()
        {
            base.ResetPrintParams();
            ((SpoolerPort)Port).Flush();
        }

        public override void FullCuttingPaper()
        {
            base.FullCuttingPaper();
            ((SpoolerPort)Port).Flush();
        }

        /// <summary>
        /// The printer opened by name in the spooler; the bytes sent wait in memory until Flush
        /// prints them as one document.
        /// </summary>
        private class SpoolerPort : IPrinterPort
        {
            private IntPtr printer = IntPtr.Zero;
            private readonly MemoryStream buffer = new MemoryStream();

            public bool IsOpen
            {
                get { return printer != IntPtr.Zero; }
            }

            public string PortName { get; set; }

            public int ReadWriteTimeout { get; set; }

            public bool OpenPort()
            {
                ClosePort();
                return !String.IsNullOrEmpty(PortName) && Win32.OpenPrinter(PortName, out printer, IntPtr.Zero);
            }

            public void ClosePort()
            {
                if (IsOpen)
                {
                    Flush();
                    Win32.ClosePrinter(printer);
                }
                printer = IntPtr.Zero;
            }

            public void SendCommand(byte[] command, byte[] data = null)
            {
                buffer.Write(command, 0, command.Length);
                if (data != null)
                    buffer.Write(data, 0, data.Length);
            }

            public void Flush()
            {
                if (buffer.Length == 0)
                    return;
                var bytes = buffer.ToArray();
                buffer.SetLength(0);
                int written;
                if (!Win32.StartDocPrinter(printer, 1, new Win32.DocInfo { DocName = "Receipt", DataType = "RAW" }))
                    throw new PrinterException(Interfaces.Printers.Enum.StatusCode.StatusWriteError, new Win32Exception());
                try
                {
                    if (!Win32.StartPagePrinter(printer) || !Win32.WritePrinter(printer, bytes, bytes.Length, out written))
                        throw new PrinterException(Interfaces.Printers.Enum.StatusCode.StatusWriteError, new Win32Exception());
                    Win32.EndPagePrinter(printer);
                }
                finally
                {
                    Win32.EndDocPrinter(printer);
                }
            }

            public int ReadResponse(byte[] buffer, int offset, int count)
            {
                return 0;
            }

            public void Dispose()
            {
                ClosePort();
            }
        }
    }
}
