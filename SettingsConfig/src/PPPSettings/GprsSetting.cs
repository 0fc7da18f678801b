/*
 * One GPRS profile: the operator's MCC and MNC, the modem's initialization command, the number to
 * dial, the login and password, and the USSD balance requests separated by '|'.
 */
using System;

namespace SettingsConfig.PPPSettings
{
    [Serializable]
    public class GprsSetting
    {
        public string Name { get; set; }
        public string MCC { get; set; }
        public string MNC { get; set; }
        public string InitializeCommand { get; set; }
        public string Number { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string BalanceCommands { get; set; }
    }
}
