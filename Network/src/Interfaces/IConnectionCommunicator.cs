/*
 * Exposes connection state that network components share: the RAS phone book, the initial route
 * list, the current interface, UAC and manual-setup flags, GPRS settings looked up by MCC and MNC,
 * and a modem-disconnect callback.
 */
using DotRas;
using Interfaces.Network;
using Network.Data;
using SettingsConfig.PPPSettings;

namespace Network.Interfaces
{
    internal interface IConnectionCommunicator
    {
        RasPhoneBook PhoneBook { get; }
        WindowsRoute[] InitialRoutes { get; }
        INetworkInterface CurrentInterface { get; }
        bool IsUACEnabled { get; }
        bool IsConfiguredManually { get; }
        GprsSetting GetGPRSSettings(string mcc, string mnc);
        void OnModemDisconnected();
    }
}
