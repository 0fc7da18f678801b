/*
 * Downloads a video from the FTP address in the URI argument into the Tmp Films folder, then moves
 * it into the Media folder, replacing any file there with the same name. OnException clears the
 * Films folder.
 */
using System;
using System.Net.Mail;
using System.Net.Mime;
using System.Net;
using System.IO;


using Garvifen.TerminalServer.UpdatesService;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common;



namespace Garvifen.Lj
{
    public class DownloadFilmLogic : RCLogic
    {

        public DownloadFilmLogic(KioskCommand command, IUpdatesService client)
            : base(command, client)
        {

        }

        protected override void OnExecute()
        {
            Log.Info("Парсинг и валидация аргументов команды...");
            string URI = ParsedArgs["URI"];
            if (!ValidateFtpAddress(URI))
            {
                throw new Exception("Введен неверный фтп адрес для загрузки видео-роликов с сервера");
            }
            Log.Info("Парсинг и валидация аргументов команды выполнены");
            Log.Info("Загрузка видео-ролика с FTP...");
            // The URI's last path segment becomes the local file name in both folders.
            var fileName = Path.GetFileName(URI);
            using(var wc = new WebClient())
            {
                // DownloadFile writes straight to the final temporary path; in the default mode,
                // reading FilmFolder first creates that folder and any missing parents.
                wc.DownloadFile(URI, DispatcherPathProvider.FilmFolder + fileName);
            }
            Log.Info("Загрузка видео-ролика с FTP выполнена");
            Log.Info("Копирование видео-ролика в рабочую директорию...");
            var newFilePath =  DispatcherPathProvider.MediaFolder + fileName;
            // File.Move throws when the target exists, so an older video with the same name is
            // deleted first.
            if(File.Exists(newFilePath))
            {
                Log.Warn("Видео-ролик с таким именем уже существует. Попытка удаления...");
                File.Delete(newFilePath);
                Log.Info("Удаление выполнено");
            }
            // Both paths are built again from the provider getters, which in the default mode
            // re-create their folders if they are missing.
            File.Move(DispatcherPathProvider.FilmFolder + fileName, DispatcherPathProvider.MediaFolder + fileName);
            Log.Info("Копирование видео-ролика в рабочую директорию выполнено");
        }

        /// <summary>
        /// Deletes the whole Films folder, so any other files staged there are removed along with a
        /// partial download.
        /// </summary>
        protected override void OnException()
        {
            SafeDeleteDirectory(DispatcherPathProvider.FilmFolder);
        }
    }
}
