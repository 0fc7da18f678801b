/*
 * Polls the free space of the drive that holds the system directory on a one-shot 30-second timer.
 * Each tick restarts the timer from its finally block for as long as the watcher is initialized.
 * HasError remembers the last state, so the pause and resume actions run only when the reading
 * crosses the limit. The payment receiver and event manager are resolved lazily on first use.
 */
#region

using System;
using System.IO;
using System.Linq;

using Interfaces;
using Interfaces.DB;
using Interfaces.Event;
using Interfaces.PaymentReceiver;

using log4net;

using Garvifen.Common.BusinessObjects.Enums;

using Utilities;

#endregion

namespace Watchers
{
    /// <summary>
    /// Слежение за свободным пространством корневого каталога системного диска
    /// </summary>
    internal class FreeSpaceWatcher : IFreeSpaceWatcher, IInitializable
    {
        /// <summary>
        /// Лимит в байтах
        /// </summary>
        public const long FreespaceLimit = 50 * 1024 * 1024;

        /// <summary>
        /// Logs the pause, the resume and any exception raised during a check.
        /// </summary>
        private readonly ILog logger = LogManager.GetLogger("FreeSpaceWatcher");

        /// <summary>
        /// Приемник платежей
        /// </summary>
        private IPaymentsReceiver paymentsReceiver;

        /// <summary>
        /// EventManager
        /// </summary>
        private IDBEventManager eventManager;

        /// <summary>
        /// Таймер
        /// </summary>
        private readonly System.Timers.Timer timer = new System.Timers.Timer(TimeSpan.FromSeconds(30).TotalMilliseconds) { AutoReset = false };

        /// <summary>
        /// The first check runs 30 seconds after this call, not immediately.
        /// </summary>
        public void Initialize()
        {
            timer.Elapsed += TimerTick;
            timer.Start();
            IsInitialized = true;
        }

        private void TimerTick(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                timer.Stop();
                string rootDirPath = Path.GetPathRoot(Environment.SystemDirectory + Path.DirectorySeparatorChar);
                // Matches a drive whose Name equals the path root, such as "C:\". If none matches,
                // the tick changes no state and only schedules the next check.
                var rootDrive = DriveInfo.GetDrives().FirstOrDefault(o => o.Name == rootDirPath);
                if (rootDrive != null)
                {
                    LastFreeSpace = rootDrive.AvailableFreeSpace;
                    // The limit is 52,428,800 bytes, so 52,428,799 free bytes triggers a pause.
                    if (LastFreeSpace < FreespaceLimit)
                    {
                        // This check means that repeated low readings after the first one do
                        // nothing.
                        if (!HasError)
                        {
                            HasError = true;
                            logger.ErrorFormat("Приостановка работы из-за нехватки свободного места, сейчас {0} КБ", LastFreeSpace / 1024);
                            if (PaymentsReceiver != null)
                            {
                                // This loop runs at most 61 times with a one-second sleep each
                                // time, so it waits up to about 61 seconds for
                                // PaymentProcessing.IsBusy to clear.
                                for (int i = 0; i <= 60; i++)
                                {
                                    if (!PaymentProcessing.IsBusy)
                                        break;
                                    System.Threading.Thread.Sleep(1000);
                                }
                                // Intake is paused whether or not the wait ended because
                                // processing finished.
                                PaymentsReceiver.SetErrorType(Garvifen.Common.BusinessObjects.PR_ERROR_TYPE.DiskSpace, true);
                            }
                            if (EventManager != null)
                            {
                                EventManager.AddToEventLog(EventSource.Payment, EventCode.SoftwareNoFreeSpace, LastFreeSpace.ToString(System.Globalization.CultureInfo.InvariantCulture));
                            }
                        }
                    }
                    else
                    {
                        // Any reading at or above the limit clears a previously raised error.
                        if (HasError)
                        {
                            HasError = false;
                            logger.ErrorFormat("Возврат к работе после нехватки свободного места, сейчас {0} КБ", LastFreeSpace / 1024);
                            if (PaymentsReceiver != null)
                            {
                                PaymentsReceiver.SetErrorType(Garvifen.Common.BusinessObjects.PR_ERROR_TYPE.DiskSpace, false);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged, and polling continues through the finally block.
                logger.Error(ex.Message, ex);
            }
            finally
            {
                // After Uninitialize, this check keeps a tick that is already running from
                // restarting the timer.
                if (IsInitialized)
                    timer.Start();
            }
        }

        #region Properties

        public Garvifen.Common.BusinessObjects.Enums.InitializePriority InitPriority
        {
            get
            {
                return InitializePriority.LOWEST;
            }
        }

        public void Uninitialize()
        {
            timer.Elapsed -= TimerTick;
            timer.Stop();
            IsInitialized = false;
        }

        /// <summary>
        /// Приемник платежей
        /// </summary>
        protected IPaymentsReceiver PaymentsReceiver
        {
            // The receiver is cached after the first resolve, and a null result is resolved again
            // on the next access.
            get { return paymentsReceiver ?? (paymentsReceiver = DependencyManager.Resolve<IPaymentsReceiver>()); }
        }

        /// <summary>
        /// EventManager
        /// </summary>
        protected IDBEventManager EventManager
        {
            get { return eventManager ?? (eventManager = DependencyManager.Resolve<IDBEventManager>()); }
        }

        #endregion

        #region IFreeSpaceWatcher Members

        public bool IsInitialized
        {
            get;
            private set;
        }

        public bool HasError
        {
            get;
            private set;
        }

        public long LastFreeSpace
        {
            get;
            private set;
        }

        /// <summary>
        /// This exposes the same byte threshold that the tick compares against.
        /// </summary>
        public long MinimumLimit
        {
            get { return FreespaceLimit; }
        }

        #endregion
    }
}
