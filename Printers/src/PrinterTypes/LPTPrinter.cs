/*
 * Sends raw byte commands to a printer on a parallel port, opening the port by name through
 * CreateFile for each read or write. OpenPort and ClosePort only flip IsOpen; no handle is kept
 * between calls, and SendCommand and ReadResponse do nothing while IsOpen is false. Each transfer
 * starts an asynchronous read or write and waits up to 500 ms on a static ManualResetEvent that
 * its completion callback sets. The lock on locker serialises state changes and transfers within
 * one instance.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Interfaces.Printers;
using Microsoft.Win32.SafeHandles;
using Printers.Other;

namespace Printers.PrinterTypes
{
    public class LPTPrinter : IPrinterPort
    {
        #region Fields

        private string portName = "LPT1";
        /// <summary>
        /// Static because the completion callbacks are static, so both events are shared by every
        /// instance.
        /// </summary>
        private static ManualResetEvent manualEventWrite = new ManualResetEvent(false);
        private static ManualResetEvent manualEventRead = new ManualResetEvent(false);
        /// <summary>
        /// Bytes the last completed read returned and whether the last write failed, set by the
        /// static callbacks.
        /// </summary>
        private static int bytesRead;
        private static bool writeFailed;
        /// <summary>
        /// Per instance, so it does not serialise two instances that use the same port.
        /// </summary>
        private object locker = new object();

        #endregion

        #region Constructors

        public LPTPrinter()
        {
            if (!String.IsNullOrEmpty(PortName))
                portName = PortName;
        }

        #endregion

        #region Properties

        public bool IsOpen { get; set; }

        public string PortName
        {
            get { return portName; }
            set { portName = value; }
        }

        public int BaudRate { get; set; }

        public int ReadWriteTimeout { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Открывает порт
        /// </summary>
        /// <returns>true - успешно открыт, false - иначе</returns>
        public bool OpenPort()
        {
            // Resets the logical state first, so reopening an open port goes through the close
            // path before being marked open again.
            ClosePort();
            try
            {
                // No device is touched here, so OpenPort succeeds even with nothing connected; a
                // missing port shows up on the first transfer.
                IsOpen = true;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Закрывает порт
        /// </summary>
        public void ClosePort()
        {
            try
            {
                lock (locker)
                {
                    // Closing an already closed port changes nothing; only the open-to-closed step
                    // sets the shared events.
                    if (IsOpen)
                    {
                        IsOpen = false;
                        manualEventWrite.Set();
                        manualEventRead.Set();
                    }
                }
            }
            catch (Exception)
            {
                // Any failure is reported as a PrinterException with ClosePortError.
                throw new PrinterException(Interfaces.Printers.Enum.StatusCode.ClosePortError);
            }
        }

        /// <summary>
        /// Отправляет команду на принтер.
        /// </summary>
        /// <param name="command">Команда встроенного языка принтера</param>
        /// <param name="data">Данные передаваемые вместе с командой</param>
        public void SendCommand(byte[] command, byte[] data)
        {
            lock (locker)
            {
                // On a closed port the command is dropped silently; the null check runs only on an
                // open port.
                if (IsOpen)
                {
                    int datalenght = 0;
                    int commandlenght = 0;

                    if (command == null)
                        throw new PrinterException(Interfaces.Printers.Enum.StatusCode.StatusInvalidParam);

                    commandlenght = command.Length;
                    if (data != null)
                        datalenght = data.Length;

                    //Инициализация полного массива байтов
                    int fulllenght = commandlenght + datalenght;
                    // Command and data are joined into one buffer so they go out in a single
                    // write. For example, a 2-byte command with 3 bytes of data gives 5 bytes,
                    // with the data starting at index 2. Null data sends the command alone.
                    byte[] cmddata = new byte[fulllenght];

                    //Заполнение массива байт для передачи на принтер
                    command.CopyTo(cmddata, 0);
                    if (datalenght > 0)
                        data.CopyTo(cmddata, commandlenght);

                    WriteToPort(cmddata, 0, fulllenght);
                }
            }
        }

        /// <summary>
        /// Читает ответ принтера
        /// </summary>
        /// <param name="buffer">Ответ</param>
        /// <param name="offset">Смещение</param>
        /// <param name="count">Количество прочитанных байт</param>
        public int ReadResponse(byte[] buffer, int offset, int count)
        {
            int result = 0;
            // Returns 0 without touching the port when it is closed.
            if (IsOpen)
            {
                result = ReadFromPort(buffer, offset, count);
            }

            return result;
        }

        #endregion

        #region INTERNAL_FUNCTIONS

        /// <summary>
        /// Чтение из порта
        /// </summary>
        /// <param name="buffer">Ответ</param>
        /// <param name="offset">Смещение</param>
        /// <param name="count">Количество прочитанных байт</param>
        /// <returns>Количество прочитанных байт</returns>
        private int ReadFromPort(byte[] buffer, int offset, int count)
        {
            try
            {
                lock (locker)
                {
                    // The port is opened for reading on every call; the handle is not kept on the
                    // instance and is closed when the call ends.
                    using (SafeFileHandle handle = Win32.CreateFile(portName, Win32.FileAccess.GenericRead, Win32.FileShare.Read, IntPtr.Zero, Win32.FileMode.OpenExisting, Win32.FileAttributes.Normal, IntPtr.Zero))
                    {
                        if (handle.IsInvalid)
                            Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());

                        FileStream fs = new FileStream(handle, FileAccess.ReadWrite);
                        manualEventRead.Reset();
                        bytesRead = 0;
                        fs.BeginRead(buffer, offset, count, ReadDone, fs);
                        // Waits at most 500 ms for ReadDone; a read that fails or times out returns
                        // 0 bytes without an error.
                        manualEventRead.WaitOne(500);

                        return bytesRead;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, including a port that cannot be opened, becomes StatusReadError.
                throw new PrinterException(Interfaces.Printers.Enum.StatusCode.StatusReadError);
            }
        }

        /// <summary>
        /// обработчик событий окончания чтения
        /// </summary>
        /// <param name="ar"></param>
        static void ReadDone(IAsyncResult ar)
        {
            try
            {
                // The stream passed as state is disposed here once the read completes.
                using (FileStream fs = (FileStream)ar.AsyncState)
                {
                    bytesRead = fs.EndRead(ar);
                }
                // Skipped when EndRead throws, so the waiting caller then runs out its full 500
                // ms.
                manualEventRead.Set();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Закрытие порта
        /// </summary>
        public void Dispose()
        {
            // Only closes the logical port, since no handle is held between calls.
            ClosePort();
        }

        /// <summary>
        /// Запись в порт
        /// </summary>
        /// <param name="buffer">Данные</param>
        /// <param name="offset">Смещение</param>
        /// <param name="count">Количество записанных байт</param>
        protected void WriteToPort(byte[] buffer, int offset, int count)
        {
            try
            {
                lock (locker)
                {
                    // Opened for writing on every call, using the current portName.
                    SafeFileHandle handle = Win32.CreateFile(portName, Win32.FileAccess.GenericWrite, Win32.FileShare.Read, IntPtr.Zero, Win32.FileMode.OpenExisting, Win32.FileAttributes.Normal, IntPtr.Zero);
                    if (handle.IsInvalid)
                    {
                        Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
                    }
                    else
                    {
                        FileStream fs = new FileStream(handle, FileAccess.ReadWrite);
                        manualEventWrite.Reset();
                        writeFailed = false;
                        // Writes the whole buffer starting at index 0.
                        fs.BeginWrite(buffer, 0, buffer.Length, WriteDone, fs);
                        // Waits at most 500 ms for WriteDone, then closes the stream, which sends
                        // what it still buffers, and disposes the handle, whether or not the
                        // callback has signalled. A write that failed fails with StatusWriteError.
                        manualEventWrite.WaitOne(500);
                        fs.Close();
                        handle.Dispose();
                        if (writeFailed)
                            throw new IOException();
                    }
                }
            }
            catch
            {
                // StatusWriteError covers a failed CreateFile and any error while writing.
                throw new PrinterException(Interfaces.Printers.Enum.StatusCode.StatusWriteError);
            }
        }

        static void WriteDone(IAsyncResult ar)
        {
            try
            {
                FileStream fs = (FileStream)ar.AsyncState;
                // An exception from EndWrite is recorded for the writer and wakes it at once.
                fs.EndWrite(ar);
                manualEventWrite.Set(); //говорит о том, что можно продолжать
            }
            catch
            {
                writeFailed = true;
                manualEventWrite.Set();
            }
        }

        #endregion

    }
}
