/*
 * Disposable printer port: open, close, send a command with optional data, and read a response.
 */
using System;

namespace Interfaces.Printers
{
    public interface IPrinterPort : IDisposable
    {
        bool IsOpen { get; }
        String PortName { get; set; }
        int ReadWriteTimeout { get; set; }
        bool OpenPort();
        void ClosePort();
        void SendCommand(byte[] command, byte[] data = null);
        /// <summary>
        /// Uses the same buffer, offset and count shape as Stream.Read.
        /// </summary>
        int ReadResponse(byte[] buffer, int offset, int count);
    }
}
