/*
 * Reasons for leaving the application. Unspecified, being first, is the enum's default value.
 */
namespace Interfaces
{
    public enum ExitReason
    {
        Unspecified,
        Restart,
        OsReboot,
        OsShutdown
    }
}
