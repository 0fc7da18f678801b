/*
 * Hardware data read through WMI: the serial number of the first physical disk that reports one,
 * or null where WMI gives none.
 */
using System;
using System.Management;

namespace Utilities
{
    public static class WmiQuery
    {
        public static string GetHddSerialNumber
        {
            get
            {
                try
                {
                    using (var searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_PhysicalMedia"))
                    {
                        foreach (ManagementBaseObject disk in searcher.Get())
                        {
                            var serialNumber = disk["SerialNumber"] as string;
                            if (!string.IsNullOrWhiteSpace(serialNumber))
                            {
                                return serialNumber;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                return null;
            }
        }
    }
}
