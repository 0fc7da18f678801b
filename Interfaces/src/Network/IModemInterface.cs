/*
 * Adds the modem's attached port name and operator name to a network interface.
 */
namespace Interfaces.Network
{
    public interface IModemInterface : INetworkInterface
    {
        string AttachedPort { get; }
        string OperatorName { get; }
    }
}
