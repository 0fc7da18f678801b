/*
 * Builds the dispatcher's folder paths under a Dispatcher folder at the root of the drive that
 * holds the Windows system directory. Every path ends in the path separator, so callers append file
 * names directly. In the default CreateNotExisting mode each getter creates its folder and any missing
 * parents, so reading a property writes to disk.
 */
using System;
using System.IO;

namespace Garvifen.Lj
{
    public static class DispatcherPathProvider
    {
        static DispatcherPathProvider()
        {
            Mode = DispatcherPathProviderMode.CreateNotExisting;
        }

        /// <summary>
        /// Returns the path unchanged in both modes; only CreateNotExisting touches the disk.
        /// </summary>
        public static string CheckDirectory(String path)
        {
            switch (Mode)
            {
                case DispatcherPathProviderMode.None:
                    break;
                case DispatcherPathProviderMode.CreateNotExisting:
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    break;
            }
            return path;
        }

        public static DispatcherPathProviderMode Mode { get; set; }
        public static String RootFolder
        {
            get
            {
                // GetPathRoot yields the drive root with its backslash, for example C:\.
                return CheckDirectory(Path.Combine(Path.GetPathRoot(Environment.SystemDirectory + Path.DirectorySeparatorChar), "Dispatcher") + Path.DirectorySeparatorChar);
            }
        }

        public static String LogFolder
        {
            get
            {
                return CheckDirectory(RootFolder + "Logs" + Path.DirectorySeparatorChar);
            }
        }

        public static String TmpFolder
        {
            get
            {
                return CheckDirectory(RootFolder + "Tmp" + Path.DirectorySeparatorChar);
            }
        }

        public static String LogPacksFolder
        {
            get
            {
                return CheckDirectory(TmpFolder + "LogPacks" + Path.DirectorySeparatorChar);
            }
        }

        public static String QueryResultFolder
        {
            get
            {
                return CheckDirectory(TmpFolder + "QueryResultFolder" + Path.DirectorySeparatorChar);
            }
        }

        public static String FilmFolder
        {
            get
            {
                return CheckDirectory(TmpFolder + "Films" + Path.DirectorySeparatorChar);
            }
        }

        public static String MediaFolder
        {
            get
            {
                return CheckDirectory(RootFolder + "Media" + Path.DirectorySeparatorChar);
            }
        }

        public static String[] LogFiles
        {
            get
            {
                // LogFolder creates the folder in the default mode, so null comes back only in
                // None mode when the folder is missing. The pattern also matches names
                // that continue after Dispatcher.log.
                if (Directory.Exists(LogFolder))
                {
                    return Directory.GetFiles(LogFolder, "Dispatcher.log*");
                }
                return null;
            }
        }
    }
}
