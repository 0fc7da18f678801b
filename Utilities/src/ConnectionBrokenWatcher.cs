/*
 * Watcher of the connection with the top-up modules that the program's context holds. Nothing
 * reads it yet, so it has no members.
 */
namespace Utilities
{
    public class ConnectionBrokenWatcher
    {
    }
}
