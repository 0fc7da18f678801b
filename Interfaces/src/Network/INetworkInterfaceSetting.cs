/*
 * Pairs an interface name with a priority and raises PropertyChanged so settings can be bound.
 */
using System.ComponentModel;

namespace Interfaces.Network
{
    public interface INetworkInterfaceSetting : INotifyPropertyChanged
    {
        string Name { get; set; }
        int Priority { get; set; }
    }
}
