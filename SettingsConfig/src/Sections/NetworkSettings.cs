/*
 * Network section of the kiosk settings: the addresses of the terminal server's services, the WCF
 * timeouts in seconds, how often the links are checked, how long an outage may last before
 * payments stop, and the saved interface priorities and modem choice. Every server address
 * defaults to this machine.
 */
using System;
using System.Xml.Serialization;
using Interfaces.Network;

namespace SettingsConfig.Sections
{
    [Serializable]
    public class NetworkSettings
    {
        public string TerminalServiceURL { get; set; } = "http://127.0.0.1:8080/TerminalService";
        public string UpdatesServiceURL { get; set; } = "http://127.0.0.1:8080/UpdatesService";
        public string PaymentsServiceURL { get; set; } = "http://127.0.0.1:8080/PaymentsService";
        public string EventsServiceURL { get; set; } = "http://127.0.0.1:8080/EventsService";
        public string BNCServiceURL { get; set; } = "http://127.0.0.1:8080/BNCService";

        /// <summary>
        /// How long the link may stay lost before payments are switched off. XmlSerializer writes
        /// no TimeSpan, so the file holds it in minutes through ConnectionTimeoutMinutes.
        /// </summary>
        [XmlIgnore]
        public TimeSpan ConnectionTimeout { get; set; } = TimeSpan.FromMinutes(30);

        [XmlElement("ConnectionTimeout")]
        public double ConnectionTimeoutMinutes
        {
            get { return ConnectionTimeout.TotalMinutes; }
            set { ConnectionTimeout = TimeSpan.FromMinutes(value); }
        }

        /// <summary>
        /// Failed server contacts after which payments are switched off.
        /// </summary>
        public int RetryCount { get; set; } = 3;

        public int OpenTimeout { get; set; } = 60;
        public int CloseTimeout { get; set; } = 60;
        public int SendTimeout { get; set; } = 60;
        public int OperationTimeout { get; set; } = 60;

        /// <summary>
        /// Seconds between connection checks and between interface priority checks.
        /// </summary>
        public int ConnectionCheckFrequency { get; set; } = 60;
        public int PriorityCheckFrequency { get; set; } = 600;

        public bool UseModem { get; set; }
        public bool NeedPing { get; set; }
        public bool EnableRouteUpdating { get; set; }
        public bool EnableNetworkClientPooling { get; set; }
        public bool EnablePaymentsClientPooling { get; set; }

        public NetworkInterfaceSetting[] InterfaceSettings { get; set; } = new NetworkInterfaceSetting[0];
        public ModemSettings ModemSettings { get; set; } = new ModemSettings();
    }
}
