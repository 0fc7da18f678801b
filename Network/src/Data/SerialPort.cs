/*
 * Holds serial port settings and turns a raw chunk of port traffic into a timestamped log entry
 * split into command and response.
 */
using System;
using System.IO.Ports;
using System.Linq;

namespace Network.Data
{
    public class SerialPortData
    {
        public string PortName { get; set; }
        public int BaudRate { get; set; }
    }

    internal struct SerialLogItem
    {
        public string SerialName { get; private set; }
        public string Command { get; private set; }
        public string Response { get; private set; }
        public string Raw { get; private set; }
        public DateTime Date { get; private set; }


        public static SerialLogItem Parse(SerialPort port, string data)
        {
            var output = new SerialLogItem
            {
                Date = DateTime.Now,
                SerialName = port.PortName,
                Raw = data
            };
            // For example, "AT+CSQ\r\r\n+CSQ: 20,99\r\n\r\nOK\r\n" gives Command "AT+CSQ" and
            // Response "+CSQ: 20,99OK", because the remaining lines are joined with no separator.
            // A single line leaves both null.
            var items = data.Split(new [] { '\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
            if (items.Length > 1)
            {
                output.Command = items[0];
                output.Response = items.Skip(1).Aggregate(string.Empty, (c,n) => c + n);
            }
            return output;
        }
    }
}
