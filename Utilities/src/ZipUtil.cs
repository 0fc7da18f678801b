/*
 * Packs the files of a folder, its subfolders included, into a zip archive written into that same
 * folder, replacing an archive of that name. The optional search pattern limits the files taken (all
 * of them when it is null); the archive itself is never packed into itself.
 */
using System.IO;
using System.IO.Compression;

namespace Utilities
{
    public static class ZipUtil
    {
        public static void ZipFiles(string directory, string zipName, string searchPattern = null)
        {
            var zipPath = Path.GetFullPath(Path.Combine(directory, zipName));
            var root = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var files = Directory.GetFiles(root, searchPattern ?? "*", SearchOption.AllDirectories);
            using (var archive = new ZipArchive(File.Create(zipPath), ZipArchiveMode.Create))
            {
                foreach (var file in files)
                {
                    if (file == zipPath)
                    {
                        continue;
                    }
                    archive.CreateEntryFromFile(file, file.Substring(root.Length).Replace(Path.DirectorySeparatorChar, '/'));
                }
            }
        }
    }
}
