/*
 * A GSM/3G modem reached through dial-up networking (RAS). DotRas reports the device; the serial
 * port the modem is attached to (found through WMI) carries the AT dialogue. Initialize reads the
 * SIM state, IMSI, operator, signal and cell over AT and the balance by USSD. Connect picks the
 * GPRS profile by the SIM's MCC and MNC (else the configured brand, through the data provider),
 * writes its initialization command, keeps a phone book entry named after the device with the
 * profile's number and dials it. A modem set up by hand keeps its entry and initialization as
 * they are. Disconnect hangs the connection up.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using DotRas;
using Interfaces.Network;
using Interfaces.Network.Enums;
using log4net;
using Network.Commands;
using Network.Data;
using Network.Interfaces;
using SettingsConfig.PPPSettings;

namespace Network.NetworkInterfaces
{
    internal class ModemInterface : IModemInterface
    {
        private static readonly ILog Logger = LogManager.GetLogger("ModemInterface");

        private IConnectionCommunicator dataProvider;
        private RasConnection connection;
        private string imsi;

        public ModemInterface(RasDevice device)
        {
            Device = device;
            Status = NetworkStatus.Disconnected;
        }

        public RasDevice Device { get; private set; }

        public static bool IsDeviceEqual(RasDevice first, RasDevice second)
        {
            return first != null && second != null && first.DeviceType == second.DeviceType && first.Name == second.Name;
        }

        internal void SetDataProvider(IConnectionCommunicator provider)
        {
            dataProvider = provider;
        }

        #region Properties

        public InterfaceType Type
        {
            get { return InterfaceType.Modem; }
        }

        public bool IsRasInterface
        {
            get { return true; }
        }

        public string Name
        {
            get { return Device.Name; }
        }

        public string FullName
        {
            get { return string.IsNullOrEmpty(AttachedPort) ? Name : string.Format("{0} ({1})", Name, AttachedPort); }
        }

        public string AttachedPort { get; private set; }
        public string OperatorName { get; private set; }
        public SimStatus SimStatus { get; private set; }
        public NetworkStatus Status { get; private set; }
        public string Balance { get; private set; }
        public int SignalQuality { get; private set; }
        public string LocationData { get; private set; }
        public bool ProvideRealtimeData { get; set; }

        public string SerialNumber
        {
            get { return imsi ?? string.Empty; }
        }

        public string Description
        {
            get { return string.Format("{0} {1}", OperatorName, SimStatus.HumanReadableStatus()).Trim(); }
        }

        public string Info
        {
            get { return string.Format("{0} [{1}]", Name, Status); }
        }

        /// <summary>
        /// The PPP adapter of the active connection, which Windows names after the phone book entry.
        /// </summary>
        public NetworkInterface PhysicalInterface
        {
            get { return connection == null ? null : NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(o => o.Name == connection.EntryName); }
        }

        public string UnicastIP
        {
            get
            {
                NetworkInterface physicalInterface = PhysicalInterface;
                UnicastIPAddressInformation address = physicalInterface == null ? null :
                    physicalInterface.GetIPProperties().UnicastAddresses.FirstOrDefault(o => o.Address.AddressFamily == AddressFamily.InterNetwork);
                return address == null ? string.Empty : address.Address.ToString();
            }
        }

        /// <summary>
        /// A point-to-point link has no gateway of its own: routes go through the link's address.
        /// </summary>
        public string GatewayIP
        {
            get { return UnicastIP; }
        }

        public IEnumerable<string> DnsAdresses
        {
            get
            {
                NetworkInterface physicalInterface = PhysicalInterface;
                return physicalInterface == null ? null : physicalInterface.GetIPProperties().DnsAddresses.Select(r => r.ToString());
            }
        }

        public long CurrentTrafficUsage
        {
            get
            {
                RasConnection current = connection;
                if (current == null)
                    return 0;
                RasLinkStatistics statistics = current.GetLinkStatistics();
                return statistics.BytesReceived + statistics.BytesTransmitted;
            }
        }

        public bool DeviceIsPresent
        {
            get { return RasDevice.GetDevices().Any(o => IsDeviceEqual(o, Device)); }
        }

        #endregion

        #region Methods

        public void Initialize()
        {
            try
            {
                AttachedPort = FindAttachedPort(Device.Name);
                if (AttachedPort == null)
                {
                    Logger.WarnFormat("Не найден порт модема {0}", Name);
                    Status = NetworkStatus.PortError;
                    return;
                }

                using (SerialPort port = OpenPort())
                {
                    ATCommand pin = ATCommand.Send(port, "AT+CPIN?", true);
                    SimStatus = !pin.IsCorrect ? SimStatus.Missing :
                        pin.Response.Contains("SIM PIN2") ? SimStatus.Pin2Needed :
                        pin.Response.Contains("SIM PUK2") ? SimStatus.Puk2Needed :
                        pin.Response.Contains("SIM PIN") ? SimStatus.PinNeeded :
                        pin.Response.Contains("SIM PUK") ? SimStatus.PukNeeded : SimStatus.Ready;
                    if (SimStatus != SimStatus.Ready)
                    {
                        Logger.WarnFormat("Модем {0}: {1}", Name, SimStatus.HumanReadableStatus());
                        Status = NetworkStatus.Invalid;
                        return;
                    }

                    ATCommand cimi = ATCommand.Send(port, "AT+CIMI");
                    imsi = cimi.IsCorrect ? cimi.Response : null;
                    OperatorName = Quoted(ATCommand.Send(port, "AT+COPS?", true).Response);
                    Match signal = Regex.Match(ATCommand.Send(port, "AT+CSQ", true).Response ?? string.Empty, @"(\d+),");
                    // +CSQ gives 0-31 (99 unknown); the kiosk reports per cent.
                    int rssi = signal.Success ? int.Parse(signal.Groups[1].Value) : 99;
                    SignalQuality = rssi == 99 ? 0 : rssi * 100 / 31;
                    ATCommand.Send(port, "AT+CREG=2");
                    LocationData = ATCommand.Send(port, "AT+CREG?", true).Response;

                    GprsSetting setting = Setting;
                    if (setting != null && !string.IsNullOrEmpty(setting.BalanceCommands))
                    {
                        string ussd = setting.BalanceCommands.Split('|')[0];
                        Balance = Quoted(ATCommand.Send(port, string.Format("AT+CUSD=1,\"{0}\",15", ussd), true, TimeSpan.FromSeconds(20)).Response);
                    }
                }
                Status = NetworkStatus.Disconnected;
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Ошибка инициализации модема {0}", Name), ex);
                Status = NetworkStatus.PortError;
            }
        }

        public void Uninitialize()
        {
            Disconnect();
        }

        public bool Connect()
        {
            if (connection != null && Status == NetworkStatus.Active)
                return true;
            if (Status == NetworkStatus.PortError || Status == NetworkStatus.Invalid)
                return false;

            GprsSetting setting = Setting;
            if (setting == null && !dataProvider.IsConfiguredManually)
            {
                Logger.WarnFormat("Для модема {0} не найден профиль GPRS", Name);
                Status = NetworkStatus.ConnectionError;
                return false;
            }

            Status = NetworkStatus.Connecting;
            try
            {
                RasPhoneBook phoneBook = dataProvider.PhoneBook;
                if (!dataProvider.IsConfiguredManually)
                {
                    using (SerialPort port = OpenPort())
                        ATCommand.Send(port, setting.InitializeCommand);
                    RasEntry entry = phoneBook.Entries.FirstOrDefault(o => o.Name == Name);
                    if (entry == null)
                    {
                        phoneBook.Entries.Add(RasEntry.CreateDialUpEntry(Name, setting.Number, Device));
                    }
                    else
                    {
                        entry.PhoneNumber = setting.Number;
                        entry.Update();
                    }
                }

                var dialer = new RasDialer { EntryName = Name, PhoneBookPath = phoneBook.Path };
                if (setting != null)
                    dialer.Credentials = new NetworkCredential(setting.Login, setting.Password);
                dialer.Dial();

                connection = RasConnection.GetActiveConnections().FirstOrDefault(o => IsDeviceEqual(o.Device, Device));
                Status = connection != null ? NetworkStatus.Active : NetworkStatus.ConnectionError;
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Не удалось установить соединение через модем {0}", Name), ex);
                Status = NetworkStatus.ConnectionError;
            }
            return Status == NetworkStatus.Active;
        }

        public bool Reconnect()
        {
            return Disconnect() && Connect();
        }

        public bool Disconnect()
        {
            try
            {
                if (connection != null)
                    connection.HangUp(true);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Не удалось разорвать соединение через модем {0}", Name), ex);
                return false;
            }
            OnDisconnected();
            return true;
        }

        /// <summary>
        /// The connection was dropped: the next Connect dials again.
        /// </summary>
        public void OnDisconnected()
        {
            connection = null;
            if (Status == NetworkStatus.Active || Status == NetworkStatus.Connecting)
                Status = NetworkStatus.Disconnected;
        }

        /// <summary>
        /// The GPRS profile of the SIM's operator: the IMSI begins with the MCC (3 digits) and MNC.
        /// </summary>
        private GprsSetting Setting
        {
            get
            {
                if (dataProvider == null)
                    return null;
                string mcc = imsi != null && imsi.Length >= 5 ? imsi.Substring(0, 3) : null;
                string mnc = imsi != null && imsi.Length >= 5 ? imsi.Substring(3, 2) : null;
                return dataProvider.GetGPRSSettings(mcc, mnc);
            }
        }

        private SerialPort OpenPort()
        {
            var port = new SerialPort(AttachedPort) { ReadTimeout = 1000, WriteTimeout = 1000 };
            port.Open();
            return port;
        }

        private static string Quoted(string response)
        {
            Match match = Regex.Match(response ?? string.Empty, "\"([^\"]*)\"");
            return match.Success ? match.Groups[1].Value : response;
        }

        private static string FindAttachedPort(string modemName)
        {
            string query = string.Format("SELECT AttachedTo FROM Win32_POTSModem WHERE Name = '{0}'", modemName.Replace("\\", "\\\\").Replace("'", "\\'"));
            using (var searcher = new ManagementObjectSearcher(query))
            {
                foreach (ManagementBaseObject modem in searcher.Get())
                    return modem["AttachedTo"] as string;
            }
            return null;
        }

        #endregion

        public override string ToString()
        {
            return string.Format("{0}:{1}", Name, Status);
        }
    }
}
