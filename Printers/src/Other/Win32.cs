/*
 * Windows API calls of the printers: CreateFile opens a device such as LPT1 by name for the
 * parallel port, and the winspool functions hand raw bytes to a printer of the Windows spooler as
 * one document. Only the flags the callers pass are declared.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Printers.Other
{
    internal static class Win32
    {
        [Flags]
        public enum FileAccess : uint
        {
            GenericRead = 0x80000000,
            GenericWrite = 0x40000000
        }

        [Flags]
        public enum FileShare : uint
        {
            Read = 0x00000001
        }

        public enum FileMode : uint
        {
            OpenExisting = 3
        }

        [Flags]
        public enum FileAttributes : uint
        {
            Normal = 0x00000080
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern SafeFileHandle CreateFile(string fileName, FileAccess fileAccess, FileShare fileShare,
            IntPtr securityAttributes, FileMode creationDisposition, FileAttributes flags, IntPtr template);

        /// <summary>
        /// Описание документа очереди печати; тип данных RAW передаёт байты принтеру без драйвера
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class DocInfo
        {
            public string DocName;
            public string OutputFile;
            public string DataType;
        }

        [DllImport("winspool.drv", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "OpenPrinterW")]
        public static extern bool OpenPrinter(string printerName, out IntPtr printer, IntPtr defaults);

        [DllImport("winspool.drv", SetLastError = true)]
        public static extern bool ClosePrinter(IntPtr printer);

        [DllImport("winspool.drv", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "StartDocPrinterW")]
        public static extern bool StartDocPrinter(IntPtr printer, int level, [In] DocInfo docInfo);

        [DllImport("winspool.drv", SetLastError = true)]
        public static extern bool EndDocPrinter(IntPtr printer);

        [DllImport("winspool.drv", SetLastError = true)]
        public static extern bool StartPagePrinter(IntPtr printer);

        [DllImport("winspool.drv", SetLastError = true)]
        public static extern bool EndPagePrinter(IntPtr printer);

        [DllImport("winspool.drv", SetLastError = true)]
        public static extern bool WritePrinter(IntPtr printer, byte[] bytes, int count, out int written);
    }
}
