/*
 * The GPRS modem part of the network settings: the profile chosen in the service menu (empty means
 * the profile is picked by the SIM's MCC and MNC) and whether the modem is set up by hand.
 */
using System;

namespace SettingsConfig.Sections
{
    [Serializable]
    public class ModemSettings
    {
        public string Brand { get; set; }
        public bool IsConfiguredManually { get; set; }
    }
}
