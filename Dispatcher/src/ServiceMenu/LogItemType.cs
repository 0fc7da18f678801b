/*
 * Level of a log entry as the log viewer reads it from the log file (INFO, DEBUG, ...).
 */
namespace Dispatcher.ServiceMenu
{
	public enum LogItemType
	{
		Info,
		Debug,
		Error,
		Warn,
		Fatal
	}
}
