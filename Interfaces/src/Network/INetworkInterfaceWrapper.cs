/*
 * Wraps a network interface with a priority, connection flag and traffic, and is comparable so
 * wrappers sort.
 */
namespace Interfaces.Network
{
    public interface INetworkInterfaceWrapper : System.IComparable<INetworkInterfaceWrapper>
    {
        INetworkInterface Interface { get; }
        int Priority { get; set; }
        bool IsConnected { get; set; }
        long TrafficUsage { get;}
        bool Disconnect();
        bool Connect();
    }
}
