/*
 * Scheduled system tasks of the kiosk and what starts them: a time of day or the start of the
 * kiosk program.
 */
namespace Garvifen.Common.BusinessObjects.SystemEvent
{
    public enum SystemEventType
    {
        Shutdown,
        IdleSleep,
        IdleHibernate,
        IdleScreenOff,
        RebootOnNoClick,
        LowMemoryReboot
    }

    public enum SystemEventStartType
    {
        Time,
        ServiceStart
    }
}
