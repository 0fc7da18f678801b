/*
 * Serial ports present on this machine, each name once.
 */
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace Utilities
{
    public static class SerialPortManager
    {
        public static IEnumerable<string> PhysicalPorts
        {
            get { return SerialPort.GetPortNames().Distinct(); }
        }
    }
}
