/*
 * Provides small SerialPort helpers that write a command ended by a carriage return and read
 * whatever text is already buffered, without waiting.
 */
using System;
using System.IO.Ports;

namespace Network.Extensions
{
    internal static class SerialPortExtensions
    {
        public static void SendCommand(this SerialPort port, string command)
        {
            // Only a carriage return is sent as the terminator, with no line feed.
            port.Write(command + "\r" );// MTS_DONGLE has problems with term chars
        }

        public static string ReadResponse(this SerialPort port)
        {
            return port.ReadExisting();
        }

        public static string ReadResponse(this SerialPort port, TimeSpan timeout)
        {
            var prevTimeout = port.ReadTimeout;
            
            return port.ReadExisting();
        }

        /// <summary>
        /// Reads right after writing, so a slow device may not have answered yet and the result can
        /// be empty.
        /// </summary>
        public static string ReadCommandResponse(this SerialPort port, string command)
        {
            port.SendCommand(command);
            return port.ReadResponse();
        }
    }
}
