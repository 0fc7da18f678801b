/*
 * Scheduled system tasks section of the kiosk settings (shutdown, idle sleep, hibernate and screen
 * off, reboots), edited in the service menu.
 */
using System;
using Garvifen.Common.BusinessObjects.SystemEvent;

namespace SettingsConfig.Sections
{
    [Serializable]
    public class SystemEventSettings
    {
        public SystemTaskSetting[] Settings { get; set; }
    }
}
