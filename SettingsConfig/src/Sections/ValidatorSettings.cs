/*
 * Bill validator section of the kiosk settings: the detected validator model, whether 1 UAH bills
 * are taken, whether the kiosk may work without a validator, the cassette capacity and the secure
 * mode of the validators that have one.
 */
using System;

namespace SettingsConfig.Sections
{
    [Serializable]
    public class ValidatorSettings
    {
        public string SelectedValidator { get; set; }
        public bool Allow1UAH { get; set; }
        public bool AllowWorkWithOutValidator { get; set; }
        public int CasetteCapacity { get; set; } = 1000;
        public bool SecureMode { get; set; }
    }
}
