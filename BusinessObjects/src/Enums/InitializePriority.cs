/*
 * Start order of the kiosk modules: they start in ascending value and stop in descending value,
 * so the database comes first and the free-space watcher last.
 */
namespace Garvifen.Common.BusinessObjects.Enums
{
    public enum InitializePriority
    {
        None = 0,
        Low = 10,
        Normal = 20,
        Sender = 30,
        EventsSender = 40,
        RemoteController = 50,
        LOWEST = 100
    }
}
