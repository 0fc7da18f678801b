/*
 * Sender that passes the kiosk's events, statistics and device records to the server.
 */
namespace Interfaces.Modules
{
    public interface IEventsSender
    {
    }
}
