/*
 * Records each device's type, model, serial and description, and marks device rows as sent by id.
 */
using Interfaces.Device;
using Garvifen.Common.BusinessObjects;

namespace Interfaces.DB
{
    public interface IDBKioskDeviceManager
    {
        void AddToKioskDevices(DeviceType deviceType, string deviceModel, string deviceSerial,
            string deviceDescription);

        KioskDevices KioskDevices { get; }

        void MarkKioskDeviceAsSent(int kioskDeviceId);
    }
}
