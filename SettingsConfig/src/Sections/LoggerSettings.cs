/*
 * Logging section of the kiosk settings, set by the server's configuration command: after how many
 * months the log files and the database log are cleaned, and the database logger switch and
 * buffer size.
 */
using System;

namespace SettingsConfig.Sections
{
    [Serializable]
    public class LoggerSettings
    {
        public int CleanLogsEveryMonthPeriod { get; set; }
        public int CleanDbLogsEveryMonthPeriod { get; set; }
        public bool DbLoggerEnabled { get; set; }
        public int DbLoggerBufferSize { get; set; }
    }
}
