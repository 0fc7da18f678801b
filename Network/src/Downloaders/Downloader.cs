/*
 * Makes sure every media file in a list is present locally with a valid MD5 hash. For each file it
 * first tries to copy a matching file found under the working directory, then downloads it if the
 * hash still fails, and retries once more after a hash mismatch. Errors from all files are
 * gathered and thrown together at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Interfaces.Network.Loader;
using log4net;
using Garvifen.Common.BusinessObjects;

namespace Network.Downloaders
{
    internal sealed class Downloader : IMultimediaDownloader
    {
        public static readonly ILog Logger = LogManager.GetLogger("Downloader");
        public int BeginDownload(List<Multimedia> multimedias)
        {
            string errorMessages = string.Empty;
            // A null or empty list is treated as an error rather than as zero downloads.
            if (multimedias == null || multimedias.Count <= 0)
            {
                throw new Exception("Ошибка. Файлы для загрузки не обнаружены.");
            }
            // Counts only files that had to be downloaded and then passed the hash check; files
            // already valid are not counted.
            int downloaded = 0;
            foreach (Multimedia multimediaInfo in multimedias)
            {
                FtpDownloader.Instance.ProcessData(multimediaInfo);                
                if (!multimediaInfo.IsMD5Valid)
                {
                    if (FtpDownloader.Instance.BeginDownload(multimediaInfo))
                    {
                        if (multimediaInfo.IsMD5Valid)
                        {
                            downloaded++;
                            continue;
                        }
                        Logger.InfoFormat("Файл {0} был загружен успешно, но хеши не совпадают. Поторяем загрузку файла.", multimediaInfo.URL);
                        // The mismatching file is deleted before the second round of up to three
                        // tries.
                        File.Delete(multimediaInfo.LocalPath);
                        if (FtpDownloader.Instance.BeginDownload(multimediaInfo))
                        {
                            if (multimediaInfo.IsMD5Valid)
                            {
                                downloaded++;
                                continue;
                            }
                            Logger.ErrorFormat("При второй попытке файл {0} был загружен успешно, но хеши не совпадают. Проверьте соответствие хешей в БД и на FTP.", multimediaInfo.URL);
                        }
                        else
                        {
                            multimediaInfo.ErrorMessage = multimediaInfo.ErrorMessage + ("Ошибка при скачивании файла " + multimediaInfo.URL);
                        }
                    }
                    else
                    {
                        multimediaInfo.ErrorMessage = multimediaInfo.ErrorMessage + ("Ошибка при скачивании файла " + multimediaInfo.URL);
                    }
                }
                // Successful downloads skip this step via continue, so text left by earlier failed
                // tries is not reported. Files that were already valid still report errors from
                // the copy step.
                if (!string.IsNullOrEmpty(multimediaInfo.ErrorMessage))
                {
                    errorMessages = errorMessages + multimediaInfo.ErrorMessage + "\r\n";
                }
            }            
            if (!string.IsNullOrEmpty(errorMessages))
            {
                // Any error discards the count, because the exception replaces the return value.
                throw new Exception(errorMessages);
            }
            return downloaded;
        }
    }
}
