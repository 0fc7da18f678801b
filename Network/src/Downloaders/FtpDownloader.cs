/*
 * Fetches one media file to its local path, either by copying a same-named file found under the
 * working directory or by downloading it with WebClient, with up to three tries. Failures are not
 * thrown. Each one appends a line to the item's ErrorMessage, which Downloader later collects.
 */
using System;
using System.IO;
using System.Net;
using log4net;
using Garvifen.Common.BusinessObjects;

namespace Network.Downloaders
{
    internal class FtpDownloader
    {
        public static readonly ILog Logger = LogManager.GetLogger("Downloader");
        private static FtpDownloader ftpDownloader;
        
        private FtpDownloader() { }

        public static FtpDownloader Instance
        {
            // The instance is created lazily on first use, without locking.
            get { return ftpDownloader ?? (ftpDownloader = new FtpDownloader()); }
        }

        public bool BeginDownload(Multimedia mInfo)
        {            
            const short countTries = 3; //максимальное число попыток загрузки файла
            // Tries run back to back with no pause, so three failures leave three error lines on
            // the item.
            for (short i = 0; i < countTries; i++)
            {
                if (i == 0)
                {
                    Logger.InfoFormat("Загрузка файла {0}",mInfo.URL);
                }
                else
                {
                    Logger.InfoFormat("Попытка №{0}, загрузки файла {1}", i + 1, mInfo.URL);
                }
                if (DownloadFile(mInfo))
                    return true;
            }
            return false;
        }

        private bool DownloadFile(Multimedia mInfo)
        {
            try
            {
                string fileName = mInfo.LocalPath;
                // GetDirectoryName returns null for a root path, hence the fallback.
                string directoryName = Path.GetDirectoryName(fileName) ?? string.Empty;
                if (!Directory.Exists(directoryName))
                    Directory.CreateDirectory(directoryName);
                new WebClient().DownloadFile(mInfo.URL, fileName);
                return true;
            }
            catch (WebException ex)
            {
                // Timeouts get their own prefix before the message; other web errors add the
                // message alone.
                if (ex.Status == WebExceptionStatus.Timeout)
                    mInfo.ErrorMessage += string.Format("Таймаут привысил допустимый {0} \r\n", ex.Message);
                else
                    mInfo.ErrorMessage = mInfo.ErrorMessage + ex.Message + "\r\n";
                return false;
            }
            catch (Exception ex)
            {
                mInfo.ErrorMessage = mInfo.ErrorMessage + ex.Message + "\r\n";
                return false;
            }
        }

        public void ProcessData(Multimedia mInfo)
        {
            try
            {
                // A local copy is searched for only when mInfo.Exists is false. Errors are logged
                // and appended to ErrorMessage, never rethrown.
                if (!mInfo.Exists)
                {
                    string directoryName = Path.GetDirectoryName(mInfo.LocalPath);
                    if (directoryName != null)
                    {
                        var directoryInfo = new DirectoryInfo(directoryName);
                        if (!directoryInfo.Exists)
                            directoryInfo.Create();
                    }                    
                    FindAndCopyFile(Environment.CurrentDirectory, mInfo);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                mInfo.ErrorMessage = mInfo.ErrorMessage + (ex.Message + "\r\n");
            }
        }

        private void FindAndCopyFile(string dirName, Multimedia mInfo)
        {
            // Searches every subfolder. GetFiles treats the name as a search pattern, so the loop
            // keeps only a file whose name equals it exactly, case included, and copies the first
            // such file.
            string[] files = Directory.GetFiles(dirName, mInfo.MultimediaName, SearchOption.AllDirectories);
            foreach (string fileName in files)
            {
                var fileInfo = new FileInfo(fileName);
                if (fileInfo.Exists && fileInfo.Name.Equals(mInfo.MultimediaName))
                {
                    // File.Copy does not overwrite, so an existing target throws, and ProcessData
                    // records the message.
                    File.Copy(fileInfo.FullName, mInfo.LocalPath);
                    return;
                }
            }
        }
    }
}
