/*
 * Declares the kernel32 SetSystemTime call and its SYSTEMTIME struct. The eight short fields must
 * keep this order, because the struct is passed by reference and read positionally by the native
 * call. SetLastError lets a false result be followed by Marshal.GetLastWin32Error.
 */
using System.Runtime.InteropServices;

namespace Garvifen.Terminal.Modules
{
    class Win32
    {

        [DllImport("kernel32.dll", SetLastError = true)]
        public extern static bool SetSystemTime(ref SYSTEMTIME systemTime);
        
        public struct SYSTEMTIME
        {
            public short year;
            public short month;
            public short dayOfWeek;
            public short day;
            public short hour;
            public short minute;
            public short second;
            public short milliseconds;
        }
    }
}
