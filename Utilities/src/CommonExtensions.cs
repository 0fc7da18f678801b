/*
 * Extensions the printing and keyboard code use: text of a check template turned into a printer
 * font number or an alignment, a number held within bounds, and the character a key types in a
 * given keyboard layout.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Input;
using Interfaces.Printers.Enum;

namespace Utilities
{
    public static class CommonExtensions
    {
        /// <summary>
        /// A number is the font itself; a letter names the printer's fonts from A (0) on.
        /// Anything else gives font 0.
        /// </summary>
        public static int ToFont(this string value)
        {
            int font;
            if (int.TryParse(value, out font))
            {
                return font;
            }
            return string.IsNullOrEmpty(value) || !char.IsLetter(value[0]) ? 0 : char.ToUpperInvariant(value[0]) - 'A';
        }

        /// <summary>
        /// "center" and "right" in any case; anything else aligns left.
        /// </summary>
        public static AlignType ToAlignType(this string value)
        {
            switch ((value ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "center":
                    return AlignType.AlignTypeCenter;
                case "right":
                    return AlignType.AlignTypeRight;
                default:
                    return AlignType.AlignTypeLeft;
            }
        }

        public static int Clamp(this int value, int min, int max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        /// <summary>
        /// The text the key gives, shifted or not, in the keyboard layout of the culture lcid; an
        /// empty string where the layout gives none.
        /// </summary>
        public static string ToUnicodeSafe(this Key key, bool shift, int lcid)
        {
            try
            {
                var virtualKey = (uint)KeyInterop.VirtualKeyFromKey(key);
                var layout = LoadKeyboardLayout(lcid.ToString("X8"), KLF_NOTELLSHELL);
                var keyState = new byte[256];
                if (shift)
                {
                    keyState[VK_SHIFT] = 0x80;
                }
                var text = new StringBuilder(8);
                var length = ToUnicodeEx(virtualKey, MapVirtualKeyEx(virtualKey, 0, layout), keyState, text, text.Capacity, 0, layout);
                return length > 0 ? text.ToString(0, length) : string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private const uint KLF_NOTELLSHELL = 0x80;
        private const int VK_SHIFT = 0x10;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadKeyboardLayout(string keyboardLayoutId, uint flags);

        [DllImport("user32.dll")]
        private static extern uint MapVirtualKeyEx(uint code, uint mapType, IntPtr keyboardLayout);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int ToUnicodeEx(uint virtualKey, uint scanCode, byte[] keyState,
            [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder text, int textSize, uint flags, IntPtr keyboardLayout);
    }
}
