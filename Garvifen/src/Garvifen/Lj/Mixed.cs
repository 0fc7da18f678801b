/*
 * Exports a named Windows event log to a text file with one semicolon-separated line for each
 * entry whose TimeGenerated lies in the range. The file is overwritten and written in code page
 * 1251.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.IO;

namespace Garvifen.Lj
{
    public static class Mixed
    {
        public static void CopySystemJournals(string journalName, string path)
        {
            // A default DateTimeRange spans MinValue to MaxValue, so every entry is exported.
            CopySystemJournals(journalName, path, new DateTimeRange());
        }

        public static void CopySystemJournals(string journalName, string path, DateTimeRange range)
        {
            var systemLog = new EventLog(journalName);
            EventLogEntryCollection eventLogRepository = systemLog.Entries;
            
            using(StreamWriter sw = new StreamWriter(path, false, Encoding.GetEncoding(1251)))
            {
                // The index runs backwards, so the file lists the newest entries first.
                for (int i = eventLogRepository.Count - 1; i >= 0; i--)
                {
                    var evLog = eventLogRepository[i];
                    if(range.InRange(evLog.TimeGenerated))
                    {
                        var line = String.Format("{0};{1};{2};{3};{4};{5};{6}", evLog.TimeGenerated, evLog.Source, evLog.EntryType, evLog.InstanceId, evLog.Category, evLog.UserName, evLog.Message);
                        // Messages that already end in CRLF are written as they are, avoiding a
                        // blank line.
                        if (line.EndsWith("\r\n"))
                            sw.Write(line);
                        else
                            sw.WriteLine(line);
                    }

                }
                sw.Close();
            }
        }
    }
}
