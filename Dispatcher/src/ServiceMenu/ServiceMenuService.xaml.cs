/*
 * Backs the kiosk's service screen. On load it fills in the terminal number, address, version and
 * operator, and it enables the shell and server-command controls only for a system user. The log
 * copy runs on a BackgroundWorker: DoWork copies the log files and exports two Windows event logs
 * to the first removable drive, while ProgressChanged and RunWorkerCompleted update the progress
 * bar and status label on the UI thread. The worker is created with the page, wired in the
 * constructor and disposed when the page unloads. The remaining buttons navigate, stop or restart
 * the software, manage the explorer shell, fetch server commands or record an inspection.
 */
namespace Dispatcher.ServiceMenu
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Windows;
    using Dispatcher.Context;
    using Dispatcher.Controls.Base;
    using Dispatcher.Helpers;

    using Interfaces;

    using Garvifen.Terminal.Modules;

    using Utilities;

    using System.Globalization;
    using System.Windows.Media;
    using System.Windows.Input;

    using Interfaces.DB.Enums;

    using Dispatcher.Controls;
    using Interfaces.Event;
    using Interfaces.DB;

    /// <summary>
    /// Логика взаимодействия для ServiceMenu_Service.xaml
    /// </summary>
    public partial class ServiceMenuService : ServiceMenuPage
    {
        /// <summary>
        /// Объект для работы в отдельном потоке.
        /// </summary>
        private BackgroundWorker worker = new BackgroundWorker();

        /// <summary>
        /// Process name without extension, as Process.GetProcessesByName expects; opening the shell
        /// uses the file name explorer.exe instead.
        /// </summary>
        private const string Explorer = "explorer";

        public ServiceMenuService() : base()
        {
            this.InitializeComponent();
            // Must be set before any ReportProgress call in WorkerDoWork, otherwise
            // BackgroundWorker throws InvalidOperationException.
            this.worker.WorkerReportsProgress = true;

            // Handlers are attached once here. ProgressChanged and RunWorkerCompleted run on the
            // UI thread because RunWorkerAsync is called from a button click, so they may touch
            // controls directly.
            this.worker.DoWork += this.WorkerDoWork;
            this.worker.ProgressChanged += this.WorkerProgressChanged;
            this.worker.RunWorkerCompleted += this.WorkerRunWorkerCompleted;
        }

        protected override void OnPageLoaded()
        {
            base.OnPageLoaded();

            // Only a system user sees the name, and the same flag enables the explorer and
            // server-command controls below; for other operators they stay disabled.
            if (ServiceMenuContext.Instance.IsSystemUser)
            {
                this.UserNameLabel.Text = string.Format("{0}", ServiceMenuContext.Instance.UserName);
            }
            ButtonOpenExplorer.IsEnabled = ButtonCloseExplorer.IsEnabled = LabelExplorerException.IsEnabled = FetchServerCommandsButton.IsEnabled = ServiceMenuContext.Instance.IsSystemUser;

            // A ClickOnce-deployed build reports the deployment version; otherwise the entry
            // assembly's version is shown, e.g. 1.2.3.4.
            if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
            {
                System.Deployment.Application.ApplicationDeployment ad = System.Deployment.Application.ApplicationDeployment.CurrentDeployment;
                this.SoftwareVersion.Text = ad.CurrentVersion.ToString();
            }
            else
            {
                this.SoftwareVersion.Text = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
            }

            int terminalId = Certificates.TerminalID;
            // Zero or a negative value is treated as no terminal number: the text stays empty and
            // the label turns maroon.
            if (terminalId > 0)
            {
                this.TerminalID.Text = terminalId.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                this.TerminalID.Foreground = System.Windows.Media.Brushes.Maroon;
            }

            // A failed database read is only logged, so the page still loads with the address
            // blank; an empty address is also left blank.
            try
            {
                var address = DBContext.KioskData.GetKioskProperty(KioskPropertyKeys.CheckKioskAddress);
                if (!string.IsNullOrEmpty(address))
                {
                    this.TerminalAddress.Text = address;
                }
            }
            catch (Exception err)
            {
                Logger.Error(err.Message);
            }

            // Preview events tunnel down before controls handle them, so every press on the page
            // is logged with its source element, including clicks on buttons.
            PreviewMouseDown += this.OnPreviewMouseDown;

            Logger.Info("Loaded page => ServiceMenuService");
        }

        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            Logger.Info(mouseButtonEventArgs.Source + " clicked");
        }

        protected override void OnPageUnloaded()
        {
            // Disposing the worker here ties its lifetime to the page; the field is nulled
            // afterward.
            base.OnPageUnloaded();
            try
            {
                this.worker.Dispose();
                worker = null;
            }
            catch (Exception err)
            {
                Logger.Error(err);
            }
        }
        
        #region Реализация работы в отдельном потоке.
        /// <summary>
        /// Функция выполняется после окончания работы в отдельном потоке.
        /// </summary>
        /// <param name="sender">Объект в котором возникло событие.</param>
        /// <param name="e">Параметры события.</param>
        private void WorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread once DoWork ends, whether it returned or threw; the bar is
            // hidden in every case.
            this.ProgressBarCopy.Visibility = Visibility.Hidden;

            // An exception thrown in DoWork, such as the missing-drive one, arrives here as
            // e.Error and its message is shown in maroon; the next copy resets the colour to
            // black.
            if (e.Error != null)
            {
                this.LabelCopyLogFiles.Foreground = System.Windows.Media.Brushes.Maroon;
                this.LabelCopyLogFiles.Text = e.Error.Message;
            }
            else if (!e.Cancelled)
            {
                // e.Result is the folder set in WorkerDoWork, e.g. E:\Logs\123\.
                this.LabelCopyLogFiles.Text = "Файли журналу успішно скопійовані в " + e.Result;
            }

            this.ButtonCopyLogFiles.IsEnabled = true;
        }

        /// <summary>
        /// Функция уведомляет о состоянии выполняющейся работы в отдельном потоке.
        /// </summary>
        /// <param name="sender">Объект в котором возникло событие.</param>
        /// <param name="e">Параметры события.</param>
        private void WorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // UserState tells the two kinds of report apart: an int is the total step count, sent
            // once at the start, and a string names the item being copied.
            if (e.UserState != null)
            {
                if (e.UserState is int)
                {
                    this.ProgressBarCopy.Maximum = Convert.ToDouble(e.UserState);
                }
                else if (e.UserState is string)
                {
                    this.LabelCopyLogFiles.Text = "Копіювання файлу " + Convert.ToString(e.UserState);
                }
            }

            // Every report advances the bar by one step, including the first one that only sets
            // Maximum.
            this.ProgressBarCopy.Value++;
        }

        /// <summary>
        /// Функция работает в отдельном потоке и копирует файлы журналов
        /// на первый найденный съёмный носитель.
        /// </summary>
        /// <param name="sender">Объект в котором возникло событие.</param>
        /// <param name="e">Параметры события.</param>
        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // This local variable shadows the field. If the sender is not a BackgroundWorker the
            // reports are skipped, but the copying still runs.
            BackgroundWorker worker = sender as BackgroundWorker;
            bool isSuccess = false;
            // Only the first removable drive found is used; the break after a successful copy
            // stops the search.
            foreach (DriveInfo drv in DriveInfo.GetDrives())
            {
                if (drv.DriveType == DriveType.Removable)
                {
                    int tId = Certificates.GetTerminalID(null);

                    // The target is a per-terminal folder on the drive root, e.g. drive E:\ and
                    // terminal 123 give E:\Logs\123\. CreateDirectory does nothing if the folder
                    // already exists.
                    string tempPath = drv.Name + "Logs\\" + tId.ToString(CultureInfo.InvariantCulture) + "\\";
                    Directory.CreateDirectory(tempPath);
                    // The source is the Dispatcher\Logs folder on the system drive root, e.g.
                    // C:\Dispatcher\Logs\; only its top-level files are taken.
                    string[] files = Directory.GetFiles(Path.GetPathRoot(Environment.SystemDirectory) + "Dispatcher\\Logs\\");
                    if (worker != null)
                    {
                        // The step total is the file count plus two for the Application and System
                        // event logs, e.g. 3 log files give a maximum of 5.
                        worker.ReportProgress(0, files.Length + 2);
                        foreach (string file in files)
                        {
                            string fileName = Path.GetFileName(file);
                            // A file of the same name already on the drive is overwritten.
                            File.Copy(file, tempPath + fileName, true);
                            worker.ReportProgress(0, file);
                        }
                        worker.ReportProgress(0, "cистемного журналу \"Додатки\"");
                    }
                    // Any I/O or event-log exception here propagates out of DoWork and reaches
                    // RunWorkerCompleted as e.Error.
                    this.CopySystemJournals("Application", tempPath + "application.csv");
                    if(worker != null)
                        worker.ReportProgress(0, "системного журналу \"Система\"");
                    this.CopySystemJournals("System", tempPath + "system.csv");

                    e.Result = tempPath; // результат работы, который получает метод WorkerRunWorkerCompleted
                    // в параметре e.Result.
                    isSuccess = true;
                    break;
                }
            }

            // isSuccess is false here only when no drive is removable; the exception becomes
            // e.Error and its message is shown in the label.
            if (!isSuccess)
            {
                throw new Exception("Знімний носій відсутній");
            }
        }

        /// <summary>
        /// Exports one Windows event log to a semicolon-separated CSV file in code page 1251,
        /// replacing any existing file at the path.
        /// </summary>
        private void CopySystemJournals(string journalName, string path)
        {
            EventLog eventLog = new EventLog(journalName);
            EventLogEntryCollection collection = eventLog.Entries;
            using (StreamWriter sw = new StreamWriter(path, false, Encoding.GetEncoding(1251)))
            {
                // Walks the entries from the last index down to zero, so the rows appear in
                // reverse of the collection's order.
                for (int i = collection.Count - 1; i >= 0 ; i--)
                {
                    EventLogEntry entry = collection[i];
                    string data = String.Format("{0};{1};{2};{3};{4};{5};{6}",
                                entry.TimeGenerated,
                                entry.Source,
                                entry.EntryType,
                                entry.InstanceId,
                                entry.Category,
                                entry.UserName,
                                entry.Message);
                    // A message that already ends with CRLF is written as is, so each entry ends
                    // with exactly one line break and leaves no blank line.
                    if (data.EndsWith("\r\n"))
                    {
                        sw.Write(data);
                    }
                    else
                    {
                        sw.WriteLine(data);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Копирование лог-файлов с диспетчера на съёмкый носитель.
        /// </summary>
        /// <param name="sender">Объект, в котором возникло событие.</param>
        /// <param name="e">Параметры события.</param>
        private void ButtonCopyLogFilesClick(object sender, RoutedEventArgs e)
        {
            // Resets the bar and the colour that a previous failure may have set to maroon.
            this.ProgressBarCopy.Value = 0;
            this.ProgressBarCopy.Visibility = Visibility.Visible;
            this.LabelCopyLogFiles.Foreground = System.Windows.Media.Brushes.Black;
            // The disabled button keeps RunWorkerAsync from being called while the worker is busy,
            // which would throw InvalidOperationException; RunWorkerCompleted enables it again.
            this.ButtonCopyLogFiles.IsEnabled = false;

            this.worker.RunWorkerAsync();
        }

        /// <summary>
        /// Возврат в главное сервисное меню.
        /// </summary>
        /// <param name="sender">Объект, в котором произошло событие.</param>
        /// <param name="e">Параметры события.</param>
        private void ButtonReturnClick(object sender, RoutedEventArgs e)
        {

            // Navigation replaces the screen content with a new page instance each time.
            UIDispatcher.ScreenContent = new ServiceMenuBase();
        }

        /// <summary>
        /// Перезагрузка программного обеспечения.
        /// </summary>
        /// <param name="sender">Объект, в котором произошло событие.</param>
        /// <param name="e">Параметры события.</param>
        private void ButtonRestartSoftwareClick(object sender, RoutedEventArgs e)
        {
            // Both restart buttons use the same shutdown call and differ only in the ExitReason
            // passed.
            DispatcherController.ShutdownDispatcher(ExitReason.Restart);
        }

        /// <summary>
        /// Перезагрузка операционной системы.
        /// </summary>
        /// <param name="sender">Объект, в котором произошло событие.</param>
        /// <param name="e">Параметры события.</param>
        private void ButtonRestartOsClick(object sender, RoutedEventArgs e)
        {
            DispatcherController.ShutdownDispatcher(ExitReason.OsReboot);
        }

        /// <summary>
        /// Выход из программного обеспечения.
        /// </summary>
        /// <param name="sender">Объект, в котором произошло событие.</param>
        /// <param name="e">Параметры события.</param>
        private void ButtonExitClick(object sender, RoutedEventArgs e)
        {
            // Exit is handled by the inherited TimerTimeout method.
            TimerTimeout();
        }

        private void ButtonOpenExplorerClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The error label is cleared first so a message from an earlier attempt does not
                // remain.
                LabelExplorerException.Text = "";
                Process.Start("explorer.exe");
            }
            catch (Exception ex)
            {
                LabelExplorerException.Text = string.Format("Помилка: {0}", ex.Message);
                Logger.WarnFormat("Не могу запустить explorer. Детали: {0}", ex.Message);
            }
        }

        private void ButtonCloseExplorerClick(object sender, RoutedEventArgs e)
        {
            try
            {
                LabelExplorerException.Text = string.Empty;
                // Every running explorer process is killed, and Close then frees the Process
                // object's handle. If one Kill throws, the loop stops, the remaining processes
                // keep running and the error is shown in the label.
                foreach (var process in Process.GetProcessesByName(Explorer))
                {
                    process.Kill();
                    process.Close();
                }
            }
            catch (Exception ex)
            {
                LabelExplorerException.Text = string.Format("Помилка: {0}", ex.Message);
                Logger.WarnFormat("Не могу выгрузить explorer. Детали: {0}", ex.Message);
            }
        }

        private void ButtonShowLogsClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.ScreenContent = new ServiceMenuLogs();
        }

        private void FetchServerCommandsClick(object sender, RoutedEventArgs e)
        {
            ModuleContext.RemoteController.ForceCommandFetch();
        }

        private void InspectionButtonClick(object sender, RoutedEventArgs e)
        {
            // The same operator text goes both to the program log and, through AddToEventLog, to
            // an event record under the TechnicalInspection source and code.
            Logger.InfoFormat("Проведен технический осмотр. Пользователь: {0} ({1})",
                ServiceMenuContext.Instance.UserLogin,
                ServiceMenuContext.Instance.UserName);

            DBContext.EventManager.AddToEventLog(EventSource.Equipment,
                EventCode.TechnicalInspection,
                string.Format("Проведен технический осмотр. Пользователь: {0} ({1})",
                ServiceMenuContext.Instance.UserLogin,
                ServiceMenuContext.Instance.UserName));
        }
    }
}
