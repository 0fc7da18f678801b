// The commands that move files over FTP: the kiosk's logs sent in zipped parts, a film fetched into
// its media folder.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xunit;

namespace Tests.RemoteControl
{
    public class FileCommandTests : RemoteControlTest
    {
        [Fact]
        public void LogsOfTheDateRangeAreCutIntoZippedPartsAndUploaded()
        {
            string log = Path.Combine(DispatcherRoot, "Logs", "Dispatcher.log");
            Directory.CreateDirectory(Path.GetDirectoryName(log));
            Files.Add(log);
            var start = new DateTime(2026, 1, 2, 10, 0, 0);
            // Parts of 10002 lines: 65 of them, more uploads than one wait can take handles.
            const int lines = 64 * 10002 + 2;
            File.WriteAllLines(log, Enumerable.Range(0, lines).Select(i => start.AddSeconds(i).ToString("yyyy-MM-dd HH:mm:ss,fff") + " [1] INFO Dispatcher - line " + i));
            string range = string.Format("dateFrom={0:yyyy-MM-dd};dateTo={1:yyyy-MM-dd}", DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1));

            Assert.True(Run("SendLogsToServer\tURI=" + Ftp.Uri("logs") + ";" + range).Single().ExecutedSuccess);

            Assert.Single(Ftp.Files.Keys, o => o.EndsWith("_Journals.zip"));
            var parts = Ftp.Files.Where(o => o.Key.EndsWith("_Dispatcher.log.zip")).Select(o => new ZipArchive(new MemoryStream(o.Value))).ToList();
            Assert.Equal(65, parts.Count);
            Assert.Equal(lines, parts.Sum(o => new StreamReader(o.Entries.Single().Open()).ReadToEnd().Split('\n').Count(line => line.Contains(" - line "))));
            Assert.False(Directory.Exists(Path.Combine(DispatcherRoot, "Tmp", "LogPacks")));

            // An address that is neither FTP nor mail fails the command.
            Assert.False(Run("SendLogsToServer\tURI=logs;dispatcherLog=false;" + range).Single().ExecutedSuccess);
        }

        [Fact]
        public void FilmIsFetchedFromFtpIntoTheMediaFolder()
        {
            string name = Guid.NewGuid().ToString("N") + ".mp4";
            Ftp.Files[name] = Encoding.UTF8.GetBytes("film");
            Files.Add(Path.Combine(DispatcherRoot, "Media", name));

            Assert.True(Run("DownloadFilm\tURI=" + Ftp.Uri("films/" + name)).Single().ExecutedSuccess);
            Assert.Equal("film", File.ReadAllText(Path.Combine(DispatcherRoot, "Media", name)));
        }
    }
}
