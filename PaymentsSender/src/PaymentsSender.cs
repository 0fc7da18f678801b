/*
 * Runs a background sender thread that, about once a second, checks the backlog of unsent payments
 * and then uploads pending payments, cassette removals, cassette installations and payment
 * notifications to a WCF payments service. Receive-payments state is switched by comparing the
 * unsent count with a configured limit, and the change is announced through the enable/disable
 * events, posted through a captured AsyncOperation or raised directly. Initialize starts the
 * thread and Uninitialize signals it through a shared ManualResetEvent and joins it. Collaborators
 * are resolved lazily from DependencyManager on first use. After any send failure, sending pauses
 * for one minute while the backlog checks go on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Interfaces;
using Interfaces.DB;
using Interfaces.Modules;
using Interfaces.UI;
using log4net;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Archiver;
using Garvifen.Common.BusinessObjects.Enums;
using Garvifen.TerminalServer.PaymentsService;
using Utilities;

namespace PaymentsSender
{
	/// <summary>
	/// Initialization priority is reported as InitializePriority.Sender; the sending work is done
	/// by PaymentsSenderThread.
	/// </summary>
	internal class PaymentsSender : Interfaces.Modules.IPaymentsSender, IInitializable
	{
		readonly ILog logger = LogManager.GetLogger("PaymentsSender");

		/// <summary>
		/// When true, the enable/disable events are posted through asyncOperation instead of being
		/// raised on the sender thread.
		/// </summary>
		bool callEventsAsync = true;
		#region Реализация паттерна Lazy для инициализации переменных
		IConnectionManager connectionManager;
		public IConnectionManager ConnectionManager
		{
			// Resolved on first access and then cached for the rest of the object's life.
			get { return connectionManager ?? (connectionManager = DependencyManager.Resolve<IConnectionManager>()); }
		}
		#endregion

		#region Реализация IPaymentsSender
		/// <summary>
		/// Created in the constructor, so posts go to the synchronization context that was current
		/// when the object was built.
		/// </summary>
		readonly AsyncOperation asyncOperation;
		readonly SendOrPostCallback disableReceivePaymentsCallback;
		readonly SendOrPostCallback enableReceivePaymentsCallback;
		public bool CallEventsAsync
		{
			get { return callEventsAsync; }
			set { callEventsAsync = value; }
		}
		/// <summary>
		/// Starts as false, so the first loop pass with a count below the limit raises
		/// EnableReceivePayments and sets this to true.
		/// </summary>
		bool receivePaymentsEnabled;
		public bool ReceivePaymentsEnabled
		{
			get { return receivePaymentsEnabled; }
		}
		public event EventHandler DisableReceivePayments;
		public event EventHandler EnableReceivePayments;
		#endregion //Реализация IPaymentsSender
    
    #region Реализация IInitializable
        bool isInitialized;
		Thread senderThread;
		ManualResetEvent senderEvent;
        /// <summary>
        /// Calling this again first runs Uninitialize, so only one sender thread runs at a time.
        /// </summary>
        public void Initialize()
        {
			logger.Info("Инициализация модуля...");
			if (isInitialized)
			{
				logger.Info("Модуль уже был проинициализирован");
				Uninitialize();
			}

			//запуск отсылки
			try
			{
				// The event is created unset, so the thread's WaitOne(1000) times out and keeps
				// looping until Uninitialize sets it.
				senderEvent = new ManualResetEvent(false);
				senderThread = new Thread(PaymentsSenderThread) {Name = "PaymentsSender"};
				senderThread.SetApartmentState(ApartmentState.STA);
				senderThread.Start();
			}
			catch (Exception _e)
			{
				logger.Error(_e.Message);
			}

			// This is set even if the thread failed to start, because the catch only logs the
			// error.
			isInitialized = true;
			logger.Info("Инициализация модуля выполнена");
		}

        /// <summary>
        /// The thread is signalled and joined before the event is closed, so the loop never waits
        /// on a closed handle.
        /// </summary>
        public void Uninitialize()
        {
			logger.Info("Деинициализация модуля...");
			try
			{
				if (isInitialized)
				{
					senderEvent.Set();
					if (senderThread != null && senderThread.IsAlive)
					{
					    senderThread.Join();
					}
					senderEvent.Close();
					isInitialized = false;
					logger.Info("Деинициализация модуля выполнена");
				}
				else
				{
					logger.Info("Модуль еще не был проинициализирован");
				}
			}
			catch (Exception e)
			{
				logger.Error(e.Message);
			}
		}
        public bool IsInitialized
        {
            get { return isInitialized; }
        }
		#region Обработчики событий приема платежей
		/// <summary>
		/// Events are raised only if there are subscribers; these helpers are shared by the direct
		/// calls and the posted callbacks.
		/// </summary>
		void OnDisableReceivePayments()
		{
			if (DisableReceivePayments != null)
				DisableReceivePayments(this, EventArgs.Empty);
		}

		void OnEnableReceivePayments()
		{
			if (EnableReceivePayments != null)
				EnableReceivePayments(this, EventArgs.Empty);
		}
		void DisableReceivePaymentsCallback(object arg)
		{
			OnDisableReceivePayments();
		}
		void EnableReceivePaymentsCallback(object arg)
		{
			OnEnableReceivePayments();
		}
		#endregion
        
		/// <summary>
		/// Each pass first updates the receive-payments state and then sends, but only when
		/// connected and the backoff time has passed.
		/// </summary>
		void PaymentsSenderThread()
		{
			// This is the earliest time sending may be tried again; it starts at now, so the first
			// connected pass sends.
			DateTime connectionNotEstablishexTimeout = DateTime.Now;
			// These sets hold, across passes, the IDs whose last send threw, because an ID is
			// removed only after its call succeeds.
			var failedSend = new HashSet<string>();
			var failedNotificationSend = new HashSet<string>();
			while (!senderEvent.WaitOne(1000))
			{
				try
				{
					//Проверка кол-ва платежей, если больше, то выключаем устройство
					int notSendPaymentsCount = PaymentManager.NotSendPaymentsCount;
					// Payments are disabled only when the count reaches the limit and the user is
					// not active. For example, with a limit of 50, a count of 50 disables payments
					// and a count of 49 re-enables them.
					if (notSendPaymentsCount >= Settings.NotSendPaymentsLimit && ReceivePaymentsEnabled && !UIManager.IsUserActive)
					{
						// Before disabling, this blocks until the processing that is under way is
						// no longer busy.
						while (PaymentProcessing.IsBusy)
						{
							Thread.Sleep(1000);
						}
						if (callEventsAsync)
						{
							asyncOperation.Post(disableReceivePaymentsCallback, null);
						}
						else
						{
							OnDisableReceivePayments();
						}

					    receivePaymentsEnabled = false;
					}
					else if (notSendPaymentsCount < Settings.NotSendPaymentsLimit && !ReceivePaymentsEnabled)
					{
						// Re-enabling needs only that the count is below the limit; unlike
						// disabling, it does not check user activity.
						if (callEventsAsync)
						{
							asyncOperation.Post(enableReceivePaymentsCallback, null);
						}
						else
						{
							OnEnableReceivePayments();
						}
					    receivePaymentsEnabled = true;
					}

					if (ConnectionManager.IsConnected && connectionNotEstablishexTimeout <= DateTime.Now)
					{
                        // The client starts as null and is fetched from ConnectionManager inside
                        // the process methods only once there is something to send.
                        // Both process methods share it, and it is given back after the pass.
                        IPaymentsService client = null;
					    try
					    {
                            ProcessPayment(ref client, failedSend);
                            ProcessNotification(ref client, failedNotificationSend);
					    }
					    catch (FaultException<PaymentsServiceException> _fe)
					    {
					        logger.Error(_fe.Detail.Message);
					        // A service fault pushes the next send attempt one minute ahead;
					        // the backlog check still runs every second.
					        connectionNotEstablishexTimeout = DateTime.Now.AddMinutes(1);
					    }
					    finally
					    {
					        if (client != null)
					            client.Dispose();
					    }
					}
				}
				catch (Exception e)
				{
					logger.Error(e.Message);
					// Any other error, from a send or from the backlog check, also sets the
					// one-minute backoff.
					connectionNotEstablishexTimeout = DateTime.Now.AddMinutes(1);
				}
			}
		}

		IDBPaymentManager _paymentManager;
	    protected IDBPaymentManager PaymentManager
	    {
			get { return _paymentManager ?? (_paymentManager = DependencyManager.Resolve<IDBPaymentManager>()); }
	    }

		IDBCassetteManager _cassetteManager;
		protected IDBCassetteManager CassetteManager
		{
			get { return _cassetteManager ?? (_cassetteManager = DependencyManager.Resolve<IDBCassetteManager>()); }
		}

	    /// <summary>
	    /// Sends one payment per iteration until no payment is returned. The removed and installed
	    /// cassettes are looked up and sent only alongside, so a send that throws ends the whole
	    /// batch.
	    /// </summary>
	    void ProcessPayment(ref IPaymentsService client, HashSet<string> failedSend)
	    {
	        Payment payment;
            Cassette cassette = null;
	        Cassette installedCassette = null;
            do
            {
                // IDs whose send threw are joined with commas, so a set holding 17 and 23 gives
                // "17,23".
                payment = PaymentManager.PaymentToSend(string.Join(",", failedSend.ToArray()));
                // When nothing is returned but the set is not empty, the set is cleared and the
                // query is repeated with an empty list, so those payments are tried again.
                if (payment == null && failedSend.Any())
                {
                    failedSend.Clear();
                    payment = PaymentManager.PaymentToSend(string.Empty);
                }
                if (payment == null)
                {
                    // The removed cassette is read only on the final pass, when no payment is
                    // left.
                    cassette = CassetteManager.RemovedCassette;
                }

                if (cassette == null)
                {
                    // While no removed cassette has been found, the installed cassette is re-read
                    // on every pass.
                    installedCassette = CassetteManager.InstalledCassette;
                }
                else
                {
                    installedCassette = null;
                }

                if (payment != null || cassette != null || installedCassette != null)
                {
                    if (client == null)
                    {
                        client = ConnectionManager.PaymentsService;
                    }
                    if (payment != null)
                    {
                        logger.InfoFormat("Отправка платежа #{0} на сервер... Обьем трафика до начала операции: {1}", payment.PayID, ConnectionManager.CurrentInterfaceTrafficUsage);

                        string paymentID = payment.PayID.ToString();
                        // The ID stays in the set if the next call throws, because the Remove
                        // below is then skipped.
                        failedSend.Add(paymentID);//для того чтобы статусы платежей, до которых возможно дойдет очередь, можно было обновить 
                        client.DeliveryPaymentZip(ArchiverSerializer.ArchiveObject(payment));
                        failedSend.Remove(paymentID);

                        logger.InfoFormat("Платеж #{0} успешно отправлен на сервер", payment.PayID);

                        // The payment is marked as sent only after the service call returns.
                        PaymentManager.MarkPaymentAsSent(payment.PayID);
                        logger.InfoFormat("Отправка платежа #{0} на сервер. Обьем трафика после завершения операции: {1}", payment.PayID, ConnectionManager.CurrentInterfaceTrafficUsage);
                    }
                    if (cassette != null)
                    {
                        logger.InfoFormat("Отправка инкассации кассеты #{0} на сервер... Обьем трафика до начала операции: {1}", cassette.CassetteID, ConnectionManager.CurrentInterfaceTrafficUsage);

                        client.CloseCassette(cassette);

                        logger.InfoFormat("Инкассации кассеты #{0} успешно отправлена на сервер", cassette.CassetteID);

                        CassetteManager.MarkCassetteRemovedAsSent(cassette.CassetteID);
                        logger.InfoFormat("Отправка инкассации кассеты #{0} на сервер. Обьем трафика после завершения операции: {1}", cassette.CassetteID, ConnectionManager.CurrentInterfaceTrafficUsage);
                    }
                    if (installedCassette != null)
                    {
                        logger.InfoFormat("Отправка установки кассеты #{0} на сервер...  Обьем трафика до начала операции: {1}", installedCassette.CassetteID, ConnectionManager.CurrentInterfaceTrafficUsage);

                        client.OpenCassette(installedCassette);

                        logger.InfoFormat("Установка кассеты #{0} успешно отправлена на сервер", installedCassette.CassetteID);

                        CassetteManager.MarkCassetteInstalledAsSent(installedCassette.CassetteID);
                        logger.InfoFormat("Отправка установки кассеты #{0} на сервер. Обьем трафика после завершения операции: {1}", installedCassette.CassetteID, ConnectionManager.CurrentInterfaceTrafficUsage);
                    }
                }
            } while (payment != null);
	    }

		/// <summary>
		/// Loops while the manager reports unsent notifications, sending and marking one
		/// notification per iteration.
		/// </summary>
		void ProcessNotification(ref IPaymentsService client, HashSet<string> failedSend)
		{
			while (PaymentManager.NotSendPaymentNotificationCount > 0)
			{
				PaymentNotification notification = PaymentManager.NotificationToSend();
				if (client == null)
				{
					client = ConnectionManager.PaymentsService;
				}
				if (notification != null)
				{
					logger.InfoFormat("Отправка {0} о платежа #{1} на сервер... Обьем трафика до начала операции: {2}", notification.NotifyBy, notification.PayId, ConnectionManager.CurrentInterfaceTrafficUsage);
				
					string paymentID = notification.PayId.ToString();
					// This uses the same failed-ID scheme as payments, keyed by the notification's
					// PayId.
					failedSend.Add(paymentID);//для того чтобы статусы платежей, до которых возможно дойдет очередь, можно было обновить 
					client.SendPaymentNotification(notification);
					failedSend.Remove(paymentID);

					logger.InfoFormat("{0} #{1} успешно отправлен на сервер", notification.NotifyBy, notification.PayId);

					PaymentManager.MarkPaymentNotificationAsSent(notification.PayId);
				}
			}
		}
		#endregion //Реализация IInitializable

		internal PaymentsSender()
		{
			// CreateOperation(null) captures the current synchronization context, which the posted
			// callbacks later run on.
			asyncOperation = AsyncOperationManager.CreateOperation(null);
			enableReceivePaymentsCallback = EnableReceivePaymentsCallback;
			disableReceivePaymentsCallback = DisableReceivePaymentsCallback;
		}

		#region Реализация паттерна Lazy для инициализации переменных
		IUIManager _uiManager;
		protected IUIManager UIManager
		{
			get { return _uiManager ?? (_uiManager = DependencyManager.Resolve<IUIManager>()); }
		}

		global::SettingsConfig.Settings _settings;
		/// <summary>
		/// Supplies NotSendPaymentsLimit, which the loop reads again on every pass.
		/// </summary>
		protected global::SettingsConfig.Settings Settings
		{
			get { return _settings ?? (_settings = DependencyManager.Resolve<global::SettingsConfig.Settings>()); }
		}
		#endregion

		public Garvifen.Common.BusinessObjects.Enums.InitializePriority InitPriority
		{
			get { return InitializePriority.Sender; }
		}
	}
}
