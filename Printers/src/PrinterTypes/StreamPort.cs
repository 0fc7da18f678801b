/*
 * Printer port over a stream: a COM port through SerialPort, or a file that stands in for the
 * device on that port. The file must exist for the device to be there; everything sent is appended
 * to it, so a printed receipt can be read back. A file never answers.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Text.RegularExpressions;
using Interfaces.Printers;

namespace Printers.PrinterTypes
{
    public class StreamPort : IPrinterPort
    {
        private Stream stream;
        private SerialPort serialPort;

        public StreamPort(string portName)
        {
            PortName = portName;
            ReadWriteTimeout = 500;
        }

        public bool IsOpen
        {
            get { return stream != null; }
        }

        public string PortName { get; set; }

        public int ReadWriteTimeout { get; set; }

        public bool OpenPort()
        {
            ClosePort();
            if (Regex.IsMatch(PortName, "^COM\\d+$", RegexOptions.IgnoreCase))
            {
                serialPort = new SerialPort(PortName, 9600) { ReadTimeout = ReadWriteTimeout, WriteTimeout = ReadWriteTimeout };
                serialPort.Open();
                stream = serialPort.BaseStream;
            }
            else if (File.Exists(PortName))
            {
                stream = new FileStream(PortName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            }
            return IsOpen;
        }

        public void ClosePort()
        {
            if (stream != null)
                stream.Dispose();
            if (serialPort != null)
                serialPort.Dispose();
            stream = null;
            serialPort = null;
        }

        public void SendCommand(byte[] command, byte[] data = null)
        {
            if (!IsOpen)
                return;
            stream.Write(command, 0, command.Length);
            if (data != null)
                stream.Write(data, 0, data.Length);
            stream.Flush();
        }

        public int ReadResponse(byte[] buffer, int offset, int count)
        {
            try
            {
                return IsOpen && stream.CanRead ? stream.Read(buffer, offset, count) : 0;
            }
            catch (TimeoutException)
            {
                return 0;
            }
        }

        public void Dispose()
        {
            ClosePort();
        }
    }
}
