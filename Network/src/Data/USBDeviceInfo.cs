/*
 * Parses a Windows USB device instance ID into vendor, product and interface numbers plus the
 * instance part, all in lower case.
 */
using System;
using System.Linq;

namespace Network.Data
{
    internal class USBDeviceInfo
    {
        public static USBDeviceInfo Parse(string deviceIDInfo)
        {
            if (string.IsNullOrEmpty(deviceIDInfo))
                return null;
            deviceIDInfo = deviceIDInfo.ToLowerInvariant();
            var strings = deviceIDInfo.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            // The ID needs at least three backslash parts with "usb" first. For example,
            // "USB\VID_1234&PID_5678&MI_02\6&ABC&0&0002" passes, while null, empty or other bus
            // IDs give null.
            if (strings.Length > 2 && strings[0] == "usb")
            {
                var info = new USBDeviceInfo();
                ParseDeviceID(info, strings[1]);
                ParseDeviceIdentityID(info, strings[2]);
                return info;
            }
            return null;
        }

        private static void ParseDeviceID(USBDeviceInfo info, string deviceId)
        {
            string[] strings = deviceId.Split(new[] { '&', '_' }, StringSplitOptions.RemoveEmptyEntries);
            // Stops one short of the end so each key reads the token after it. For example,
            // "vid_1234&pid_5678&mi_02" gives VID "1234", PID "5678" and MI "02"; a missing key
            // leaves its property null.
            for (int i = 0; i < strings.Length - 1; i++)
            {
                var item = strings[i];
                switch (item)
                {
                    case "vid":
                        info.VID = strings[i + 1];
                        break;
                    case "pid":
                        info.PID = strings[i + 1];
                        break;
                    case "mi":
                        info.MI = strings[i + 1];
                        break;
                }
            }
        }

        private static void ParseDeviceIdentityID(USBDeviceInfo info, string identity)
        {
            // With more than one '&', the last segment is dropped, so "6&abc&0&0002" gives
            // "6&abc&0". With one '&' or none, the whole string is kept.
            if (identity.ToCharArray().Count(o => o == '&') > 1)
            {
                var lastIndex = identity.LastIndexOf('&');
                info.IdentityID = identity.Substring(0, lastIndex);
            }
            else
            {
                info.IdentityID = identity;
            }
        }

        #region Properties

        public string VID { get; private set; }

        public string PID { get; private set; }

        public string MI { get; private set; }

        public string IdentityID { get; private set; }

        #endregion
    }
}
