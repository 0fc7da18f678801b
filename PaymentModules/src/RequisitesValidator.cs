/*
 * Validates a client's payment details for the current service, either online through the payments
 * server or locally when the service needs no online check. BeginValidate starts one background
 * thread per validation, and the _validationInProgress flag (0 or 1) rejects overlapping starts.
 * On that thread, ValidationThreadProcess chooses the path, and ValidationThreadProc posts its
 * started, completed and failed callbacks through an AsyncOperation captured at construction.
 * Those callbacks move the payments receiver between WaitingForValidationResult and ReadyToWork.
 * They also apply the server's variables, fixed price, service override and payment limits to the
 * client service before raising public events. Validate checks a request cache before calling the
 * server, and the server call is retried once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using Interfaces;
using Interfaces.ClientService;
using Interfaces.ClientService.Data;
using Interfaces.DB;
using Interfaces.Language;
using Interfaces.Modules;
using Interfaces.PaymentReceiver;
using Interfaces.RequisitesValidation;
using Interfaces.Statistic;
using Interfaces.UI;
using log4net;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Archiver;
using Garvifen.Common.BusinessObjects.NonCashPayments;
using Garvifen.Common.BusinessObjects.Validation;
using Utilities;
using Utilities.ExtensionHelpers;
using Garvifen.TerminalServer.PaymentsService;
using Garvifen.Terminal.Modules;
using SettingsConfig;

namespace PaymentModules
{
    using System.ServiceModel;

    /// <summary>
    /// Sync and async results are both written into client service items. IsValid is set on the
    /// last item, while variables and overrides go to the current item.
    /// </summary>
    internal class RequisitesValidator : IRequisitesValidator
    {
        protected readonly ILog Logger = LogManager.GetLogger("RequisitesValidator");

        public event EventHandler ValidationStarted;
        public event EventHandler<ValidationEventArgs> ValidationCompleted;
        public event EventHandler<ValidationEventArgs> ValidationFailed;
        public event EventHandler<RequisiteValidationArgs> ValidationChanged;

        /// <summary>
        /// AsyncOperationManager captures the SynchronizationContext current when this object is
        /// created. Posted callbacks therefore run on that context, not on the validation thread.
        /// </summary>
        private readonly AsyncOperation _asyncOperation = AsyncOperationManager.CreateOperation(null);
        /// <summary>
        /// Field initializers cannot reference instance methods, so the callback delegates are
        /// assigned in the constructor and reused for every post.
        /// </summary>
        private readonly SendOrPostCallback _validationStartedCallback;
        private readonly SendOrPostCallback _validationCompletedCallback;
        private readonly SendOrPostCallback _validationFailedCallback;
        private readonly object _locker = new object();
        private readonly IDBServiceManager _serviceInfoProvider = DependencyManager.Resolve<IDBServiceManager>();
        public ValidationParam CurrentValidationData { get; protected set; }

        internal RequisitesValidator()
        {
            _validationStartedCallback = ValidationStartedCallback;
            _validationCompletedCallback = ValidationCompletedCallback;
            _validationFailedCallback = ValidationFailedCallback;
        }

        #region Modules

        private IClientServiceManager _clientServiceManager;

        protected IClientServiceManager ClientServiceManager
        {
            get { return _clientServiceManager ?? (_clientServiceManager = DependencyManager.Resolve<IClientServiceManager>()); }
        }

        private IDBKioskLockManager _kioskLockManager;
        protected IDBKioskLockManager KioskLockManager
        {
            get { return _kioskLockManager ?? (_kioskLockManager = DependencyManager.Resolve<IDBKioskLockManager>()); }
        }

        private ILanguageContext _languageContext;
        protected ILanguageContext LanguageContext
        {
            get { return _languageContext ?? (_languageContext = DependencyManager.Resolve<ILanguageContext>()); }
        }

        private IPaymentsReceiver _paymentsReceiver;

        protected IPaymentsReceiver PaymentsReceiver
        {
            get { return _paymentsReceiver ?? (_paymentsReceiver = DependencyManager.Resolve<IPaymentsReceiver>()); }
        }

        private IUIManager _uiManager;
        protected IUIManager UIManager
        {
            get { return _uiManager ?? (_uiManager = DependencyManager.Resolve<IUIManager>()); }
        }

        private IConnectionManager _connectionManager;
        public IConnectionManager ConnectionManager
        {
            get { return _connectionManager ?? (_connectionManager = DependencyManager.Resolve<IConnectionManager>()); }
        }

        private IStatisticAccounter _statisticAccounter;

        public IStatisticAccounter StatisticAccounter
        {
            get { return _statisticAccounter ?? (_statisticAccounter = DependencyManager.Resolve<IStatisticAccounter>()); }
        }

        /// <summary>
        /// Kept as an int so it can be set and cleared with Interlocked.Exchange. A value of 1
        /// means a validation thread is running.
        /// </summary>
        private int _validationInProgress;
        public bool ValidationInProgress
        {
            get { return _validationInProgress == 1; }
        }

        private Thread _validationThread;

        /// <summary>
        /// Aborting the thread skips its finally block's normal completion, so
        /// ValidationFinishedCallback is called here to restore the receiver state and clear the
        /// in-progress flag.
        /// </summary>
        public void Abort()
        {
            try
            {
                if (ValidationInProgress)
                {
                    _validationThread.Abort();
                    ValidationFinishedCallback();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка при прерывании валидации", ex);
            }
        }
        #endregion

        #region Validation


        public bool NeedOnlineValidation
        {
            get
            {
                // Decided by the service of the last item in the client service manager, as
                // recorded in the terminal's service database.
                var serviceId = ClientServiceManager.LastItem.ServiceId;
                var onlineValidationNeed = _serviceInfoProvider.IsOnlineValidated(serviceId);
                Logger.InfoFormat("Сервис #{0}. Проверка реквизитов онлайн {1}.", serviceId, onlineValidationNeed ? "включена" : "выключена");
                return onlineValidationNeed;
            }
        }
        #endregion
        /// <summary>
        /// Runs on the background thread started by BeginValidate. It always ends in
        /// ValidationFinishedCallback, which clears the in-progress flag whether validation
        /// succeeded, failed or threw.
        /// </summary>
        public void ValidationThreadProcess(ValidationParam validationParam)
        {
            Logger.Debug("Валидация запущена");

            // A null parameter becomes an ordinary account check in the current UI language.
            validationParam = validationParam ?? new ValidationParam
            {
                CurrentLanguage = LanguageContext.Culture.Name,
                RequestType = "ValidateAccount"
            };

            // Resets the receiver's unsuccessful-tries value before each new validation.
            PaymentsReceiver.UnsuccessfulTries = null;
            try
            {
                if (NeedOnlineValidation)
                {
                    Logger.Debug("Необходима онлайн проверка реквизитов");

                    var serviceVariable = ClientServiceManager.CurrentItem;
                    // Any service substitution from an earlier validation is cleared, so only the
                    // override in this response applies.
                    serviceVariable.OverrideService = null;

                    // A lock id of 0 means the item has no open kiosk lock yet, so a fresh one is
                    // created. An item that already carries a lock keeps it.
                    if (serviceVariable.KioskLockId == 0)
                    {
                        Logger.Debug("Создание lockId");
                        SetNewKioskLock();     //создаем новый lockId если валидация идет не в комбо
                        Logger.DebugFormat("lockId создан, {0}", serviceVariable.KioskLockId);
                    }

                    if (validationParam.ShowValidationScreen)
                    {
                        UIManager.ShowValidationWindow();
                    }
                    BeginValidateCurrentItem(validationParam);
                }
                else
                {
                    // For services without online checking, no server call is made and the item is
                    // marked valid according to the request-type rule in
                    // UpdateServiceValidationState.
                    UpdateServiceValidationState(validationParam);

                    OnValidationChanged(ValidationStatus.Completed, validationParam);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                // Reached when, for example, BeginValidateCurrentItem throws because no service id
                // is set. The last item is marked invalid and subscribers get a Failed status with
                // the exception message.
                IsLastServiceValid = false;
                OnValidationChanged(ValidationStatus.Failed, validationParam, ex.Message);
            }
            finally
            {
                ValidationFinishedCallback();
            }
        }

        /// <summary>
        /// Validity changes only for ValidateAccount requests or when OverrideServiceState is set.
        /// For example, a request of another type without that flag leaves IsValid unchanged even
        /// when it succeeds.
        /// </summary>
        private void UpdateServiceValidationState(ValidationParam validationParameters, bool state = true)
        {
            if (validationParameters.RequestType == "ValidateAccount" || validationParameters.OverrideServiceState) //если тип валидации или задан флаг override service state "OverrideServiceState"
            {
                IsLastServiceValid = state;
            }
        }

        /// <summary>
        /// <seealso cref="IRequisitesValidator.BeginValidate"/>
        /// </summary>
        /// <param name="validationParam"></param>
        public void BeginValidate(ValidationParam validationParam = null)
        {

            // The check and the set of the flag are made under one lock, so two concurrent callers
            // cannot both see 0 and start two threads. The second call just logs and returns.
            lock (_locker)
            {
                if (_validationInProgress != 0)
                {
                    Logger.Debug("Валидация уже запущена");
                    return;
                }
                Interlocked.Exchange(ref _validationInProgress, 1);
            }
            // A background thread, so a validation still running does not keep the process alive
            // at shutdown.
            _validationThread = new Thread(() => ValidationThreadProcess(validationParam)) { IsBackground = true };
            _validationThread.Start();
        }
        /// <summary>
        /// Called on the validation thread. The result callbacks are only posted, so on a queued
        /// context they may run after the flag has already been cleared here.
        /// </summary>
        private void ValidationFinishedCallback()
        {
            if (PaymentsReceiver.State == PrState.WaitingForValidationResult)
            {
                var lastState = PaymentsReceiver.State;
                PaymentsReceiver.SetState(PrState.ReadyToWork); //сброс
                Logger.DebugFormat("Сброс состояния модуля {0} => {1}", lastState, PaymentsReceiver.State);
            }

            Interlocked.Exchange(ref _validationInProgress, 0);
            Logger.Debug("Валидация завершена");
        }

        /// <summary>
        /// Any existing lock on the item is first marked for closing and its id reset. A new unique
        /// id is then stored and recorded in the lock table. If recording fails, the error is
        /// logged and the new id stays on the item.
        /// </summary>
        public void SetNewKioskLock(IClientService serviceVariable = null)
        {
            CloseKioskLock(serviceVariable);
            serviceVariable = serviceVariable ?? ClientServiceManager.CurrentItem;

            serviceVariable.KioskLockId = DispatcherCommon.GetUniqueId(Certificates.TerminalID, true);
            try
            {
                KioskLockManager.InsertKioskLock(serviceVariable.KioskLockId, serviceVariable.ServiceId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// With no argument, the current item is used. Items whose lock id is 0 are left untouched.
        /// </summary>
        public void CloseKioskLock(IClientService serviceVariable = null)
        {
            serviceVariable = serviceVariable ?? ClientServiceManager.CurrentItem;
            if (serviceVariable.KioskLockId != 0)
            {
                KioskLockManager.MarkKioskLockNeedToClose(serviceVariable.KioskLockId);
                serviceVariable.KioskLockId = 0;
            }
        }

        public bool OnlineValidationPassed(ValidationEventArgs args)
        {
            Logger.InfoFormat("Реквизиты {0} проверку. ValidateResult = {1}", args.ValidateResult ? "прошли" : "не прошли", args.ValidateResult);

            return args.ValidateResult;
        }

        /// <summary>
        /// Runs when no server response was obtained at all. The item is marked invalid, a Failed
        /// status is raised, and a validation request is counted with the value 1, where a rejected
        /// response counts 2.
        /// </summary>
        private void PaymentReceiverValidationFailed(ValidationEventArgs e)
        {
            IsLastServiceValid = false;
            OnValidationChanged(ValidationStatus.Failed, e.ValidationParameters, e.ValidateMessage);
            StatisticAccounter.Add(StatisticTypes.ValidationRequests, 1, 0);
        }

        /// <summary>
        /// Write-only. It logs the value and does nothing when the manager has no last item.
        /// </summary>
        public bool IsLastServiceValid
        {
            set
            {
                Logger.InfoFormat("IsServiceValid = {0}", value);
                var lastItem = ClientServiceManager.LastItem;
                if(lastItem != null)
                {
                    lastItem.IsValid = value;
                }
            }
        }

        /// <summary>
        /// Variables from the response are copied into the current item first, even when the check
        /// did not pass. The value and override lookups below then read them back through the
        /// client service context.
        /// </summary>
        private void PaymentReceiverValidationCompleted(ValidationEventArgs e)
        {
            SetVarsFromValidation(e.Vars);

            if (OnlineValidationPassed(e))
            {
                UpdateServiceValidationState(e.ValidationParameters);

                var varList = DependencyManager.Resolve<IClientServiceContext>().AllVariables;
                if (varList.HasVariable("fixed_price"))
                {
                    decimal fixedPrice;
                    // The price is parsed with en-US conventions and NumberStyles.Any, so
                    // "1,234.50" gives 1234.50. If the text does not parse, TryParse leaves 0, and
                    // 0 is what gets set.
                    decimal.TryParse(varList.ValueFor<string>("fixed_price"), System.Globalization.NumberStyles.Any,
                        CultureInfo.GetCultureInfo("en-US"), out fixedPrice);
                    ClientServiceManager.LastItem.SetFixedPrice(fixedPrice);
                }

                // The server can substitute another service. Convert.ToInt32 throws on non-numeric
                // text, and an id that is unknown to the terminal database turns the whole result
                // into a failure.
                var overrideServiceID = varList.ValueFor<string>("serv_id_override");
                if (!string.IsNullOrEmpty(overrideServiceID))
                {
                    Logger.DebugFormat("Обнаружен сервис для подмены {0}", overrideServiceID);
                    var serviceFromOverrideId = _serviceInfoProvider.GetServiceInfo(Convert.ToInt32(overrideServiceID));
                    if (serviceFromOverrideId == null)
                    {
                        Logger.DebugFormat("Подменный сервис отсутствует в БД терминала");
                        SetValidationCompletedFailed(e);
                        return;
                    }
                    var oldService = ClientServiceManager.CurrentItem.Service;
                    ClientServiceManager.CurrentItem.OverrideService = serviceFromOverrideId;

                    Logger.DebugFormat("Cервис {0} подменен на {1}", oldService, serviceFromOverrideId);
                }

                var payMinOverride = varList.ValueFor<string>("pay_min_override");
                var payMaxOverride = varList.ValueFor<string>("pay_max_override");
                // Each payment limit is replaced only when its override variable is non-empty. A
                // missing variable keeps the service's own limit.
                if (!string.IsNullOrEmpty(payMinOverride))
                    ClientServiceManager.LastItem.Service.Service.PayMin = payMinOverride.ToNullableDecimal();
                if (!string.IsNullOrEmpty(payMaxOverride))
                    ClientServiceManager.LastItem.Service.Service.PayMax = payMaxOverride.ToNullableDecimal();

                OnValidationChanged(ValidationStatus.Completed, e.ValidationParameters, e.ValidateMessage);
            }
            else
            {
                SetValidationCompletedFailed(e);
            }
        }

        /// <summary>
        /// With no item given, values go to the current item. An empty collection leaves the item
        /// unchanged. Each variable is written through the item's indexer by name and type, so
        /// repeated names overwrite earlier values.
        /// </summary>
        private void SetVarsFromValidation(ICollection<Variable> variables, IClientService service = null)
        {
            var serviceVariable = service ?? ClientServiceManager.CurrentItem;
            if (variables.IsEmpty())
            {
                return;
            }
            foreach (var variable in variables)
            {
                serviceVariable[variable.Name, variable.VarType] = variable.Value;
            }
        }

        /// <summary>
        /// Used when the server answered but rejected the details, or when the override service is
        /// missing. The item is marked invalid under the request-type rule, and subscribers receive
        /// UnChanged rather than Failed.
        /// </summary>
        private void SetValidationCompletedFailed(ValidationEventArgs e)
        {
            UpdateServiceValidationState(e.ValidationParameters, false);
            OnValidationChanged(ValidationStatus.UnChanged, e.ValidationParameters, e.ValidateMessage);
            StatisticAccounter.Add(StatisticTypes.ValidationRequests, 2, 0);
        }

        /// <summary>
        /// Validates a specific item synchronously without raising any events. A null server result
        /// marks the item invalid, and services without online checking count as valid.
        /// </summary>
        public OutValidateArgs Validate(IClientService var)
        {
            OutValidateArgs outValidate;

            if (_serviceInfoProvider.IsOnlineValidated(var.ServiceId))
            {

                var params_ = new ValidationParam
                {
                    CurrentLanguage = LanguageContext.Culture.Name,
                    RequestType = "ValidateAccount"
                };

                if (var.KioskLockId == 0)
                {
                    SetNewKioskLock(var); //создаем новый lockId если валидация идет не в комбо
                }
                outValidate = Validate(params_, var);
            }
            else
            {
                outValidate = new OutValidateArgs { ValidateResult = true };//  if there is no online valdation for service
            }

            if (outValidate != null)
            {
                SetVarsFromValidation(outValidate.Vars, var);
                var.IsValid = outValidate.ValidateResult;
            }
            else
            {
                var.IsValid = false;
            }

            return outValidate;
        }
        
        #region event handling
        /// <summary>
        /// Every path out of a validation reports its final status through this one event, together
        /// with the parameters and any server message.
        /// </summary>
        private void OnValidationChanged(ValidationStatus status, ValidationParam parameters, string message = null)
        {
            ValidationChanged?.Invoke(this, new RequisiteValidationArgs(status, parameters, message));
        }

        private void OnValidationStarted()
        {
            ValidationStarted?.Invoke(this, null);
        }

        /// <summary>
        /// The internal handling runs before external subscribers, so by the time
        /// ValidationCompleted fires the item already has its variables, validity and overrides
        /// applied.
        /// </summary>
        private void OnValidationCompleted(ValidationEventArgs args)
        {
            PaymentReceiverValidationCompleted(args);
            ValidationCompleted?.Invoke(this, args);
        }

        private void OnValidationFailed(ValidationEventArgs args)
        {
            PaymentReceiverValidationFailed(args);
            ValidationFailed?.Invoke(this, args);
        }

        /// <summary>
        /// Each result callback moves the receiver back to ReadyToWork only if it is still waiting.
        /// A state changed elsewhere in the meantime is left alone.
        /// </summary>
        private void ValidationFailedCallback(object arg)
        {
            if (PaymentsReceiver.State == PrState.WaitingForValidationResult)
            {
                PaymentsReceiver.SetState(PrState.ReadyToWork);
            }

            OnValidationFailed(arg as ValidationEventArgs);
        }

        /// <summary>
        /// Posted at the start of every online request, so the receiver is in
        /// WaitingForValidationResult while the server call is in flight.
        /// </summary>
        private void ValidationStartedCallback(object arg)
        {
            PaymentsReceiver.SetState(PrState.WaitingForValidationResult);
            OnValidationStarted();
        }

        private void ValidationCompletedCallback(object arg)
        {
            if (PaymentsReceiver.State == PrState.WaitingForValidationResult)
            {
                PaymentsReceiver.SetState(PrState.ReadyToWork);
            }

            OnValidationCompleted(arg as ValidationEventArgs);
        }
        #endregion
        #region New validation
        private IDBRequestCacheManager _cacheManager;
        public IDBRequestCacheManager CacheManager
        {
            get
            {
                return _cacheManager ?? (_cacheManager = DependencyManager.Resolve<IDBRequestCacheManager>());
            }
        }

        /// <summary>
        /// Runs on the validation thread and does not return until the request is done. A null
        /// result from Validate, caused by an exception or two failed server attempts, is posted as
        /// a failure with no output. Traffic usage is logged before and after the request.
        /// </summary>
        private void ValidationThreadProc(ValidationParam data)
        {
            Logger.InfoFormat("Поток стартовал...  Обьем трафика до начала операции: {0}", ConnectionManager.CurrentInterfaceTrafficUsage);
            _asyncOperation.Post(_validationStartedCallback, null);

            var validationParam = data;
            var outValidate = Validate(validationParam);
            if (outValidate != null)
                _asyncOperation.Post(_validationCompletedCallback, new ValidationEventArgs(outValidate, validationParam));
            else
                _asyncOperation.Post(_validationFailedCallback, new ValidationEventArgs(null, validationParam));

            Logger.InfoFormat("Поток завершил работу. Обьем трафика после завершения операции: {0}", ConnectionManager.CurrentInterfaceTrafficUsage);
        }

        /// <summary>
        /// Returns a cached response when one matches the request. Otherwise it calls the server.
        /// Any exception while building the request or using the cache yields null.
        /// </summary>
        public OutValidateArgs Validate(ValidationParam validationParam, IClientService service = null)
        {
            var requestManager = CacheManager;
            try
            {
                // формируем входные данные
                var serviceVariable = service ?? ClientServiceManager.CurrentItem;
                var inValidateArgs = new InValidateArgs(serviceVariable.KioskLockId
                    , serviceVariable.ServiceId
                    , serviceVariable.Properties
                    , validationParam.RequestType
                    , validationParam.CurrentLanguage ?? "uk-UA");

                //проверка запроса в кеше
                Logger.DebugFormat("Проверка запроса в кеше...");
                OutValidateArgs outValidateArgs = requestManager.GetCachedRequest(inValidateArgs);
                if (outValidateArgs == null)
                {
                    Logger.DebugFormat("Запроса в кеше нет, валидация на сервере...");
                    outValidateArgs = ValidateInternal(inValidateArgs);
                    Logger.DebugFormat("Валидация на сервере завершена");

                    //кеширование запроса отбработанного на сервере
                    if (outValidateArgs != null && outValidateArgs.ValidateResult)
                    {
                        if (outValidateArgs.СacheExpirationDate.HasValue)
                        {
                            Logger.InfoFormat("С сервера получен ответ который необходимо закешировать. (ServiceID = {0}, RequestType = {1}, CurrentLanguage = {2}, СacheExpirationDate = {3}, СacheKeyVars = {4})", inValidateArgs.ServiceID, inValidateArgs.RequestType, inValidateArgs.CurrentLanguage, outValidateArgs.СacheExpirationDate.Value.ToString("dd.MM.yyyy HH:mm:ss"), string.IsNullOrEmpty(outValidateArgs.СacheKeyVars) ? "Любое значение" : outValidateArgs.СacheKeyVars);

                            // The cache write is queued to the thread pool, so returning the
                            // result is not delayed by the database save.
                            ThreadPool.QueueUserWorkItem((object o) => requestManager.SaveCachedRequest(inValidateArgs, outValidateArgs));
                        }
                    }
                }
                else
                {
                    Logger.Info("Отсылаемый запрос найден в закешированных. Отправка запроса на сервер не требуется.");
                }
                return outValidateArgs;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Sends the request compressed through the archiver and unpacks the response. Any failure,
        /// whether a service fault, a connection error or anything else, is logged and the request
        /// is retried exactly once. For example, a connection error followed by a successful second
        /// attempt returns the server's response, and two failures return null.
        /// </summary>
        private OutValidateArgs ValidateInternal(InValidateArgs inArgs, bool tryAgain = true)
        {
            try
            {
                using (var pc = ConnectionManager.PaymentsService)
                {
                    return ArchiverSerializer.ExtractObject<OutValidateArgs>(pc.ValidateExZip(ArchiverSerializer.ArchiveObject(inArgs)));
                }
            }
            catch (FaultException<PaymentsServiceException> ex)
            {
                Logger.Error(ex.Detail.Message, ex);
            }
            catch (CommunicationException)
            {
                Logger.Info("Ошибка связи");
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
            if (tryAgain)
            {
                Logger.Info("Повторная валидация...");
                return ValidateInternal(inArgs, false);
            }
            return null;
        }

        private void BeginValidateCurrentItem(ValidationParam validationParam)
        {
            var clientService = ClientServiceManager.CurrentItem;

            // A missing service id throws. ValidationThreadProcess catches it and reports a Failed
            // status.
            if (clientService.ServiceId <= 0)
                throw new Exception("Реквизиты не указаны");

            Logger.InfoFormat("Сервис: {0}. Платеж #{1}. Тип запроса: {2}. Реквизиты: {3}",
                clientService.ServiceId, clientService.KioskLockId, validationParam.RequestType, clientService.PropsStr);

            // Inactive services are not sent to the server. The receiver is reset and the failure
            // callback is posted with no result, so the item is marked invalid.
            if (!clientService.Service.Service.Activated)
            {
                PaymentsReceiver.SetState(PrState.ReadyToWork);
                _asyncOperation.Post(_validationFailedCallback, new ValidationEventArgs(null, validationParam));
                Logger.WarnFormat("Сервис #{0} неактивен. Проверка реквизитов невозможна", clientService.ServiceId);
                return;
            }

            Logger.Info("Запуск валидации на сервере");
            // Called directly, not on a new thread. This code already runs on the thread started
            // by BeginValidate.
            ValidationThreadProc(validationParam);
        }
        #endregion
    }
}
