/*
 * Collects kiosk logs for a date range and uploads them as zip archives. OnExecute writes the
 * selected Windows event logs, and optionally a screenshot, into a journals folder, zips it and
 * queues it on the thread pool for SendFile. It then copies each dispatcher log written within the
 * range, and ParsingFile cuts each copy into parts, zipping and yielding each part so it can be
 * queued at once. Each upload gets its own AutoResetEvent. OnExecute waits for all of them, unless
 * an upload failed, and then deletes the LogPacks folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net.Mail;
using System.Net.Mime;
using System.Net;
using System.IO;

using Garvifen.Common;
using Garvifen.TerminalServer.UpdatesService;
using Garvifen.Common.BusinessObjects;
using System.Collections;
using Utilities;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Globalization;



namespace Garvifen.Lj
{
    public class SendLogsLogic : RCLogic
    {
        /// <summary>
        /// One handle per queued upload, set by SendFile when it is done with that file.
        /// </summary>
        public List<WaitHandle> resetEventFileDelete = new List<WaitHandle>();
        /// <summary>
        /// Each flag starts true and is overwritten from its argument; together they also choose
        /// the letters in archive names.
        /// </summary>
        private bool systemEventLogSend = true;
        private bool appEventLogSend = true;
        private bool dispatcherLogSend = true;

        public SendLogsLogic(KioskCommand command, IUpdatesService client)
            : base(command, client)
        {
        }

        /// <summary>
        /// A missing or non-boolean argument counts as true, so a log kind is left out only when
        /// its argument parses as false.
        /// </summary>
        private void bindArgumentProcedure(string argumentName, out bool argumentValue)
        {
            if (!Boolean.TryParse(ParsedArgs[argumentName], out argumentValue))
            {
                argumentValue = true;
            }
        }

        void SendFile(Object stateInfo)
        {
            State state = stateInfo as State;
            if (state == null)
            {
                return;
            }

            var zipFileName = state.zipFileName;
            var comment = ParsedArgs["comment"];

            UrlType urlType;
            var fileName = Path.GetFileName(zipFileName);

            Log.Info("Парсинг и валидация аргументов команды...");
            string URI = ParsedArgs["URI"];
            try
            {
                if (!ValidateFtpAddress(URI))
                {
                    if (!ValidateMailAddress(URI))
                    {
                        throw new Exception("Введен неверный фтп адрес для отправки логов на сервер");
                    }
                    urlType = UrlType.Mail;
                }
                else
                {
                    urlType = UrlType.Ftp;
                }
                Log.InfoFormat("Тип адреса определен как {0}", Enum.GetName(urlType.GetType(), urlType));

                switch (urlType)
                {
                    case UrlType.Ftp:
                        Log.Info(String.Format("Отправка файла {0} по FTP...", fileName));
                        // URI is treated as a directory, and the archive name is appended after a
                        // slash.
                        URI = URI + "/" + fileName;
                        var requestFTP = (FtpWebRequest)FtpWebRequest.Create(URI);
                        requestFTP.Method = WebRequestMethods.Ftp.UploadFile;

                        // The whole archive is read into memory so that ContentLength can be set
                        // before the body is written. Each upload keeps its own bytes: the parts
                        // are sent from several pool threads at once.
                        var byteZip = File.ReadAllBytes(zipFileName);

                        requestFTP.ContentLength = byteZip.Length;

                        using (Stream writer = requestFTP.GetRequestStream())
                        {
                            writer.Write(byteZip, 0, byteZip.Length);
                            writer.Close();
                        }

                        Log.Info(String.Format("Отправка файла {0} по FTP выполнена", fileName));
                        break;
                    case UrlType.Mail:
                        Log.Info(String.Format("Отправка файла {0} на почту...", fileName));

                        // Host, port, SSL and credentials come from the updates service; the SMTP
                        // username is also the sender address.
                        var smtpSettings = Client.GetSmtpClient();

                        SmtpClient sc = new SmtpClient();
                        sc.Host = smtpSettings.Host;
                        sc.Port = smtpSettings.Port;
                        sc.EnableSsl = smtpSettings.Ssl;
                        sc.Credentials = new NetworkCredential(smtpSettings.Username, smtpSettings.Password);
                        // This callback is process-wide through ServicePointManager and accepts a
                        // server certificate only when there are no policy errors.
                        ServicePointManager.ServerCertificateValidationCallback = delegate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
                        { return sslPolicyErrors == SslPolicyErrors.None; };
                        using (var mail = new MailMessage(smtpSettings.Username, URI))
                        {
                            mail.Attachments.Add(new Attachment(zipFileName));
                            // The subject is the directory holding the archive, which carries the
                            // pack name.
                            mail.Subject = Path.GetDirectoryName(zipFileName);
                            mail.Body = !String.IsNullOrEmpty(comment) ? String.Format("Комментарий к логам: {0}", comment) : "Attached";
                            sc.Send(mail);
                        }

                        Log.Info(String.Format("Отправка файла {0} на почту выполнена", fileName));
                        break;
                    default:
                        throw new InvalidOperationException("Неподдерживаемый тип адреса для отправки лог-файлов");
                }
            }
            catch (Exception ex)
            {
                // A bad address or a failed upload marks the whole command failed and sets
                // errorSendLogs, which stops OnExecute from starting further log files and lets it
                // skip the final wait.
                Command.ExecutedSuccess = false;
                Command.ErrorMessage = ex.Message;
                Log.InfoFormat(ex.Message);
                this.errorSendLogs = true;
            }
            finally
            {
                // Signalled in finally, so both success and failure release the waiting OnExecute.
                state.deleteFileResetEvent.Set();
            }
        }

        /// <summary>
        /// Reads the timestamp from the first two space-separated fields in yyyy-MM-dd HH:mm:ss,FFF
        /// form, with up to three optional fraction digits. A line with fewer fields or another
        /// layout returns false.
        /// </summary>
        bool ParsingLine(string line, out DateTime dateTime)
        {
            var spl = line.Split(new char[] { ' ' });
            if (spl.Length < 2)
            {
                dateTime = DateTime.MinValue;
                return false;
            }
            string format = "yyyy-MM-dd HH:mm:ss,FFF";
            return DateTime.TryParseExact(String.Format("{0} {1}", spl[0], spl[1]), format, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime);
        }

        /// <summary>
        /// Line count per dispatcher log part; the split happens on the line after count passes
        /// this value.
        /// </summary>
        private const int maxCountLines = 10000;
        /// <summary>
        /// Format for the date parts of archive and folder names.
        /// </summary>
        private const string dateFormat = "dd.MM.yyyy HH.mm";
        private DateTime dateFrom, dateTo;
        private bool errorSendLogs = false;

        protected override void OnExecute()
        {
            // These are tried in this order, and only after the current culture fails.
            var array = new string[3] { "en-US", "ru-RU", "uk-UA" };
            var parsedDateTo = XDateTime.TryParse(ParsedArgs["dateTo"], array, out dateTo);
            var parsedDateFrom = XDateTime.TryParse(ParsedArgs["dateFrom"], array, out dateFrom);

            {
                bindArgumentProcedure("systemEventLog", out systemEventLogSend);
                bindArgumentProcedure("appEventLog", out appEventLogSend);
                bindArgumentProcedure("dispatcherLog", out dispatcherLogSend);
            }

            // A missing or unparsable bound leaves the range open on that side.
            if (!parsedDateFrom)
            {
                this.dateFrom = DateTime.MinValue;
            }

            if (!parsedDateTo)
            {
                this.dateTo = DateTime.MaxValue;
            }

            // Moves dateTo to 23:59:59 of its day so the whole last day is included: a dateTo of
            // 14:30 gets 9:29:59 added. For MaxValue the offset is slightly negative, so the sum
            // stays in range.
            var endDayTime = TimeSpan.FromSeconds(86399) - this.dateTo.TimeOfDay;
            this.dateTo += endDayTime;

            if (this.dateFrom > this.dateTo)
            {
                var sb = new StringBuilder();
                sb.AppendFormat("Начальная дата [{0}] не может быть больше чем конечная дата [{1}]", this.dateFrom, this.dateTo);
                throw new Exception(sb.ToString());
            }
            Log.Info("Парсинг и валидация аргументов команды выполнены");
            Log.Info("Копирование файлов логгирования и журналов...");
            var dateRange = new DateTimeRange(dateFrom, dateTo);


            var sbPackName = new StringBuilder();
            // The name lists the kiosk ID, from, to, the flags, then the current time. The flags
            // are S, A and D for the selected log kinds, so a run with only appEventLog false
            // gives SD.
            sbPackName.AppendFormat("LogPack_{3}_{1}_{2}_{4}_{0}",
                DateTime.Now.ToString(SendLogsLogic.dateFormat),
                this.dateFrom.ToString(SendLogsLogic.dateFormat),
                this.dateTo.ToString(SendLogsLogic.dateFormat),
                this.Command.KioskID,
                (systemEventLogSend ? "S" : "") + (appEventLogSend ? "A" : "") + (dispatcherLogSend ? "D" : ""));
            // LogPackFolder is only a naming base: GetDirectoryName drops its trailing separator,
            // and the real folders are siblings named after it with _Journals or _<log file name>
            // appended.
            LogPackFolder = DispatcherPathProvider.LogPacksFolder + sbPackName + Path.DirectorySeparatorChar;
            var jourPath = String.Format("{0}_{1}{2}", Path.GetDirectoryName(LogPackFolder), "Journals", Path.DirectorySeparatorChar);
            RCLogic.SafeDeleteDirectory(LogPackFolder);
            DispatcherPathProvider.CheckDirectory(jourPath);
            // будем отправлять скриншот если есть соответствующий аргумент
            // по умолчанию не отправляем
            var paramsTakeScreenshot = ParsedArgs["TakeScreenshot"];
            if (paramsTakeScreenshot != null && paramsTakeScreenshot.Equals("1"))
            {
                File.Move(ScreenshotTaker.GetScreenshot(), jourPath + @"screenshot.jpg");
            }

            if (appEventLogSend)
                Mixed.CopySystemJournals("Application", jourPath + "application.csv", dateRange);
            if (systemEventLogSend)
                Mixed.CopySystemJournals("System", jourPath + "system.csv", dateRange);

            Log.Info("Копирование файлов логгирования и журналов выполнено");

            Log.Info("Архивация  журнальных файлов файлов...");

            // The path queued below is this folder plus the archive name.
            var journalsName = new DirectoryInfo(jourPath).Name;
            var zipName = journalsName + ".zip";

            ZipUtil.ZipFiles(jourPath, zipName, null);

            Log.Info("Архивация журнальных файлов выполнена");

            var zipJournalPackFilePath = jourPath + zipName;
            AutoResetEvent fileSentEvent = new AutoResetEvent(false);
            State state = new State(zipJournalPackFilePath, fileSentEvent);
            this.resetEventFileDelete.Add(fileSentEvent);
            // The journals archive is queued whatever the event-log flags are.
            ThreadPool.QueueUserWorkItem(this.SendFile, state);
            if (dispatcherLogSend)
            {
                foreach (var logFile in DispatcherPathProvider.LogFiles)
                {
                    // Checked before each log file, so once an upload fails no further log files
                    // are started.
                    if (this.errorSendLogs)
                        break;

                    // A file is selected by its last write time, not by the entries inside it.
                    var fileLastWriteDateTimeUTC = File.GetLastWriteTimeUtc(logFile);
                    //кладем файлики в диапазоне дат
                    if (dateRange.InRange(fileLastWriteDateTimeUTC))
                    {
                        // Each log is copied into the LogPacks root and the copy is split, which
                        // leaves the live file untouched.
                        string dispatcherCopy = DispatcherPathProvider.LogPacksFolder + Path.GetFileName(logFile);
                        File.Copy(logFile, dispatcherCopy);

                        // ParsingFile is lazy: each part is zipped and queued as soon as it is
                        // cut, so uploads run while the rest of the file is still being split.
                        foreach (var path in ParsingFile(dispatcherCopy))
                        {
                            fileSentEvent = new AutoResetEvent(false);
                            state = new State(path, fileSentEvent);
                            this.resetEventFileDelete.Add(fileSentEvent);
                            ThreadPool.QueueUserWorkItem(this.SendFile, state);
                        }
                    }
                }
            }

            // On error the wait is skipped by short-circuit and cleanup happens at once. Otherwise
            // the events are waited on one by one with no timeout, which blocks until every
            // SendFile has signalled, however many parts there are.
            if (this.errorSendLogs || this.resetEventFileDelete.All(o => o.WaitOne()))
            {
                RCLogic.SafeDeleteDirectory(DispatcherPathProvider.LogPacksFolder);
            }

        }

        /// <summary>
        /// Any failure deletes the whole LogPacks folder, including the journals and parts from
        /// this run.
        /// </summary>
        protected override void OnException()
        {
            RCLogic.SafeDeleteDirectory(DispatcherPathProvider.LogPacksFolder);
        }

        string LogPackFolder;
        /// <summary>
        /// Iterator that splits one copied log into parts. Each part is written into a folder named
        /// from LogPackFolder and the log file name. That folder is then renamed using the first
        /// and last timestamps of the part, zipped, and the archive path is yielded. The next part
        /// reuses the original folder name.
        /// </summary>
        IEnumerable<String> ParsingFile(String filePath)
        {
            var count = 0;
            System.IO.StreamWriter writer = null;
            var fileName = Path.GetFileName(filePath);
            var partStart = dateFrom;
            var partEnd = dateTo;

            StringBuilder dirName = new StringBuilder();
            dirName.AppendFormat("{0}_{1}{2}", Path.GetDirectoryName(LogPackFolder), fileName, Path.DirectorySeparatorChar);
            StringBuilder fileCopy = new StringBuilder();
            fileCopy.AppendFormat(Path.Combine(dirName.ToString(), fileName));

            var sbFileName = new StringBuilder();
            var sbDir = new StringBuilder();
            var sbMoveDir = new StringBuilder();

            try
            {
                using (var sr = new System.IO.StreamReader(filePath))
                {
                    string line;

                    while ((line = sr.ReadLine()) != null)
                    {
                        // Peek returning -1 marks the current line as the last one in the file.
                        var peek = sr.Peek();

                        //парсим первую дату
                        if (count == 0)
                        {
                            // A line without a parsable timestamp falls back to dateTo for naming.
                            if (!ParsingLine(line, out partStart))
                                partStart = dateTo;
                        }

                        //парсим последнюю дату
                        if (count == SendLogsLogic.maxCountLines || peek == -1)
                        {
                            if (!ParsingLine(line, out partEnd))
                                partEnd = dateTo;
                        }

                        var newWriteFile = count > SendLogsLogic.maxCountLines;
                        if (writer == null || newWriteFile || peek == -1)
                        {
                            count = 0;

                            if (writer != null)
                            {
                                // The last line has not been written when this branch is reached,
                                // so it is added before the part is closed.
                                if (peek == -1)
                                {
                                    writer.WriteLine(line);
                                }
                                writer.Close();
                                writer = null;
                                sbFileName.Length = 0;
                                sbFileName.AppendFormat("LogPack_{3}_{1}_{2}_{4}_{0}",
                                    DateTime.Now.ToString(SendLogsLogic.dateFormat),
                                    partStart.ToString(SendLogsLogic.dateFormat),
                                    partEnd.ToString(SendLogsLogic.dateFormat),
                                    this.Command.KioskID,
                                    (systemEventLogSend ? "S" : "") + (appEventLogSend ? "A" : "") + (dispatcherLogSend ? "D" : ""));
                                sbDir.Length = 0;

                                sbDir.Append(DispatcherPathProvider.LogPacksFolder + sbFileName + Path.DirectorySeparatorChar);
                                sbMoveDir.Length = 0;
                                sbMoveDir.AppendFormat("{0}_{1}{2}", Path.GetDirectoryName(sbDir.ToString()), fileName, Path.DirectorySeparatorChar);
                                var oldDirMove = dirName.ToString();
                                var newDirMove = sbMoveDir.ToString();
                                // The renamed folder gives the archive and the mail subject the
                                // part's own time span.
                                Directory.Move(oldDirMove, newDirMove);
                                var dirJournalsName = new DirectoryInfo(newDirMove).Name;
                                var zipLogName = dirJournalsName + ".zip";
                                RCLogic.Log.Info(String.Format("Архивация файла {0} начата ...", zipLogName));

                                ZipUtil.ZipFiles(newDirMove, zipLogName, null);

                                RCLogic.Log.Info(String.Format("Архивация файла {0} выполнена ...", zipLogName));
                                String zipPath = newDirMove + zipLogName;
                                // Execution pauses here until the caller asks for the next part,
                                // so the upload is queued before splitting continues.
                                yield return zipPath;

                                if (peek != -1)
                                {
                                    dirName.Length = 0;
                                    dirName.AppendFormat("{0}_{1}{2}", Path.GetDirectoryName(LogPackFolder), fileName, Path.DirectorySeparatorChar);
                                    fileCopy.Length = 0;
                                    fileCopy.AppendFormat("{0}_{1}_{2}", dirName, Path.GetFileNameWithoutExtension(filePath), Path.GetExtension(filePath));
                                }
                            }

                            // In a single-line file no writer is open when that last line arrives,
                            // so nothing is yielded.
                            if (peek != -1)
                            {
                                DispatcherPathProvider.CheckDirectory(dirName.ToString());
                                writer = new System.IO.StreamWriter(fileCopy.ToString(), true);
                            }
                        }

                        if (writer != null && peek != -1)
                        {
                            writer.WriteLine(line);
                        }
                        if (!newWriteFile)
                            count++;
                    }
                }
            }
            finally
            {
                // Runs when the consuming foreach finishes or is abandoned by an exception,
                // closing any part still open.
                if (writer != null)
                {
                    writer.Close();
                }
            }
        }
    }
}
