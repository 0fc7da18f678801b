/*
 * Records kiosk configuration changes with an optional user id, marks them sent by id and time,
 * and returns the current value of a parameter.
 */
using System;
using System.Collections.Generic;
using Interfaces.DB.Enums;
using Garvifen.Common.BusinessObjects;

namespace Interfaces.DB
{
    public interface IDBSettingsConfig
    {
        void AddToKioskConfigSettings(KioskConfigParameters parameter, string settingValue, int? userId = null);
        void MarkConfigSettingsAsSent(int id, DateTime time);
        List<ConnectionSettingsConfig> GetSettingsConfig { get; }
        string GetConfigValue(KioskConfigParameters parameter);
    }
}
