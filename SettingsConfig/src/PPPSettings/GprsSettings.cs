/*
 * Root of the modem profiles file gprs.config: the GPRS profiles the modem can dial with.
 */
using System;

namespace SettingsConfig.PPPSettings
{
    [Serializable]
    public class GprsSettings
    {
        public GprsSetting[] Settings { get; set; }
    }
}
