/*
 * Abstracts reading and writing raw bytes on a serial port, and is disposable so the port can be
 * released.
 */
using System;

namespace Interfaces.CashValidator
{
    public interface IComPortManipulator : IDisposable
    {
        int ReadFromSerialPort(ref byte[] buffer, int offset, int count);
        void WriteToSerialPort(byte[] buffer, int offset, int count);
    }
}
