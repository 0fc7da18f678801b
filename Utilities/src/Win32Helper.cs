/*
 * The Windows product key, decoded from the DigitalProductId value in the registry (25 characters
 * in five groups of five), or null where the registry holds none.
 */
using System;
using System.Text;
using Microsoft.Win32;

namespace Utilities
{
    public static class Win32Helper
    {
        private const string KeyChars = "BCDFGHJKMPQRTVWXY2346789";

        public static string WindowsProductKey
        {
            get
            {
                try
                {
                    var view = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
                    using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                    using (var key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                    {
                        var productId = key == null ? null : key.GetValue("DigitalProductId") as byte[];
                        return productId == null || productId.Length < 67 ? null : DecodeProductKey(productId);
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Bytes 52 to 66 hold the key as a number in base 24. From Windows 8 on, byte 66 divided by
        /// 6 is odd, and the letter N stands at the position given by the first digit.
        /// </summary>
        private static string DecodeProductKey(byte[] productId)
        {
            var data = new byte[15];
            Array.Copy(productId, 52, data, 0, 15);
            var isWin8 = (data[14] / 6 & 1) != 0;
            data[14] = (byte)(data[14] & 0xF7);
            var key = new StringBuilder();
            var last = 0;
            for (var i = 24; i >= 0; i--)
            {
                var current = 0;
                for (var j = 14; j >= 0; j--)
                {
                    current = current * 256 + data[j];
                    data[j] = (byte)(current / 24);
                    current %= 24;
                }
                key.Insert(0, KeyChars[current]);
                last = current;
            }
            if (isWin8)
            {
                key.Remove(0, 1);
                key.Insert(last, 'N');
            }
            for (var i = 20; i > 0; i -= 5)
            {
                key.Insert(i, '-');
            }
            return key.ToString();
        }
    }
}
