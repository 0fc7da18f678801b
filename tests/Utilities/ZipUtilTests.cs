// Packing a folder of logs or query results for sending (SendLogsLogic, ExecuteQueryLogic).
using System.IO;
using System.IO.Compression;
using System.Linq;
using Utilities;
using Xunit;

namespace Tests.Utilities
{
    public class ZipUtilTests
    {
        [Fact]
        public void FolderRoundTripsThroughTheArchiveWrittenBesideItsFiles()
        {
            var directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(directory, "Journals"));
            try
            {
                File.WriteAllText(Path.Combine(directory, "result.csv"), "id;sum\n1;10.50\n");
                File.WriteAllText(Path.Combine(directory, "Journals", "system.csv"), "event");

                ZipUtil.ZipFiles(directory, "pack.zip");
                // A second run replaces the archive and does not pack it into itself.
                ZipUtil.ZipFiles(directory, "pack.zip", null);

                using (var archive = ZipFile.OpenRead(Path.Combine(directory, "pack.zip")))
                {
                    Assert.Equal(new[] { "Journals/system.csv", "result.csv" }, archive.Entries.Select(o => o.FullName).OrderBy(o => o));
                    using (var reader = new StreamReader(archive.GetEntry("result.csv").Open()))
                    {
                        Assert.Equal("id;sum\n1;10.50\n", reader.ReadToEnd());
                    }
                }

                ZipUtil.ZipFiles(directory, "only.zip", "*.csv");
                using (var archive = ZipFile.OpenRead(Path.Combine(directory, "only.zip")))
                {
                    Assert.Equal(2, archive.Entries.Count);
                }
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }
    }
}
