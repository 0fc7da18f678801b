/*
 * Stand-in for the DotRas library, the .NET wrapper of Windows dial-up networking (RAS): only the
 * members the kiosk calls. It reaches no RAS service and no modem: it reports no dial-up devices
 * and no active connections, its watcher raises no events, a phone book keeps its entries in
 * memory, and dialling fails with a RasException. A kiosk built with it runs on its LAN links only.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;

namespace DotRas
{
    public enum RasDeviceType
    {
        Modem
    }

    public enum RasPhoneBookType
    {
        User
    }

    public class RasException : Exception
    {
        public RasException(string message) : base(message)
        {
        }
    }

    public sealed class RasDevice
    {
        public string Name { get; private set; }
        public RasDeviceType DeviceType { get; private set; }

        public static ReadOnlyCollection<RasDevice> GetDevices()
        {
            return new ReadOnlyCollection<RasDevice>(new List<RasDevice>());
        }
    }

    public sealed class RasLinkStatistics
    {
        public long BytesTransmitted { get; private set; }
        public long BytesReceived { get; private set; }
        public long LinkSpeed { get; private set; }
    }

    public sealed class RasConnection
    {
        public string EntryName { get; private set; }
        public RasDevice Device { get; private set; }

        public static ReadOnlyCollection<RasConnection> GetActiveConnections()
        {
            return new ReadOnlyCollection<RasConnection>(new List<RasConnection>());
        }

        public RasLinkStatistics GetLinkStatistics()
        {
            return new RasLinkStatistics();
        }

        public void HangUp(bool pollForDisconnect)
        {
        }
    }

    public class RasConnectionEventArgs : EventArgs
    {
        public RasConnection Connection { get; private set; }
    }

    public sealed class RasConnectionWatcher
    {
        public bool EnableRaisingEvents { get; set; }
        public event EventHandler<RasConnectionEventArgs> Connected;
        public event EventHandler<RasConnectionEventArgs> Disconnected;
    }

    public sealed class RasEntry
    {
        public string Name { get; private set; }
        public string PhoneNumber { get; set; }
        public RasDevice Device { get; private set; }

        public static RasEntry CreateDialUpEntry(string name, string phoneNumber, RasDevice device)
        {
            return new RasEntry { Name = name, PhoneNumber = phoneNumber, Device = device };
        }

        public bool Update()
        {
            return true;
        }
    }

    public sealed class RasPhoneBook
    {
        public string Path { get; private set; }
        public ICollection<RasEntry> Entries { get; private set; }

        public static string GetPhoneBookPath(RasPhoneBookType phoneBookType)
        {
            return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Network", "Connections", "Pbk", "rasphone.pbk");
        }

        public void Open(string phoneBookPath)
        {
            Path = phoneBookPath;
            Entries = new List<RasEntry>();
        }
    }

    public sealed class RasDialer
    {
        public string EntryName { get; set; }
        public string PhoneBookPath { get; set; }
        public NetworkCredential Credentials { get; set; }

        public void Dial()
        {
            throw new RasException(string.Format("Dial-up networking is not available here: {0} cannot be dialled", EntryName));
        }
    }
}
