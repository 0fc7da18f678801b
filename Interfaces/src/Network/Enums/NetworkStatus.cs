/*
 * Status values for a network link and the kinds of link; InterfaceType.Undefined is 0, the
 * default.
 */
namespace Interfaces.Network.Enums
{
    public enum NetworkStatus
    {
        Invalid,
        PortError,
        ConnectionError,
        Disconnected,
        Active,
        Connecting
    }

    public enum InterfaceType
    {
        Undefined=0,
        Lan,
        Modem
    }
}
