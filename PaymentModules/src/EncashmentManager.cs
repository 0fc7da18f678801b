/*
 * Runs a cash collection from a kiosk and builds the collection receipt. PerformEncash checks
 * things in a fixed order: the receiver state, then whether the cassette is out, then that an open
 * cassette exists. It then reconciles that cassette with the server, closes it locally and, if
 * asked, prints the receipt. Every receipt path goes through the private PrintEncashCheck. That
 * method has the factory build the template and then prints it on whichever ICheckPrint it is
 * given. The physical printer and the XML printer used for the email HTML both come in this way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Interfaces;
using Garvifen.TerminalServer.PaymentsService;
using Interfaces.PaymentReceiver;
using Utilities;
using Garvifen.Common.BusinessObjects;
using log4net;
using Interfaces.Event;
using Interfaces.Modules;
using Interfaces.Printers;
using Interfaces.CashValidator;
using Interfaces.CashValidator.Enums;
using System.Collections.Specialized;
using Interfaces.Printers.Enum;
using PaymentModules.Encashment;
using PaymentModules.Encashment.Providers;
using PaymentModules.Encashment.Facotory;

namespace PaymentModules
{
    /// <summary>
    /// Service dependencies are resolved lazily from DependencyManager on first use and then cached
    /// in their backing fields. The only exception is Settings.
    /// </summary>
    internal class EncashmentManager : IEncashmentManager
    {
        protected readonly ILog Logger = LogManager.GetLogger("EncashmentManager");

        #region modules
        private IPaymentsReceiver _paymentsReceiver;

        protected IPaymentsReceiver PaymentsReceiver
        {
            get { return _paymentsReceiver ?? (_paymentsReceiver = DependencyManager.Resolve<IPaymentsReceiver>()); }
        }

        private Interfaces.DB.IDBPaymentContext _paymentContextManager;
        public Interfaces.DB.IDBPaymentContext PaymentContextManager
        {
            get
            {
                return _paymentContextManager ?? (_paymentContextManager = DependencyManager.Resolve<Interfaces.DB.IDBPaymentContext>());
            }
        }

        private IConnectionManager _connectionManager;
        public IConnectionManager ConnectionManager
        {
            get { return _connectionManager ?? (_connectionManager = DependencyManager.Resolve<IConnectionManager>()); }
        }

        private Interfaces.DB.IDBEventManager _eventManager;
        public Interfaces.DB.IDBEventManager EventManager
        {
            get { return _eventManager ?? (_eventManager = DependencyManager.Resolve<Interfaces.DB.IDBEventManager>()); }
        }

        /// <summary>
        /// Resolved on every access rather than cached, so each read sees whatever settings
        /// instance is currently registered.
        /// </summary>
        private SettingsConfig.Settings Settings
        {
            get { return DependencyManager.Resolve<SettingsConfig.Settings>(); }
        }
        #endregion
        #region Инкассация

        /// <summary>
        /// A remote collection has no physical collector. The fixed label is passed as both name
        /// and login. The cassette-removed check is bypassed and no receipt is printed, but
        /// reconciliation and the local close still run.
        /// </summary>
        public bool PerformRemoteEncash(int userId)
        {
            return PerformEncash(userId, "Удаленная инкассация", "Удаленная инкассация", true, false);
        }

        /// <summary>
        /// Returns false when a precondition fails or server reconciliation throws. In that case
        /// the local cassette stays open, so the collection can simply be retried. Returns true
        /// only after the cassette has been closed locally.
        /// </summary>
        public bool PerformEncash(int userId, string userName, string userLogin, bool encashWithoutCassette, bool printEncashmentCheck = true)
        {
            Logger.InfoFormat("Инкассация. Инкассатор {0}({1})", userName, userLogin);

            // Collection is allowed only from a normal ready state or to retry after a failed
            // collection. In any other receiver state the method returns false before touching the
            // cassette.
            List<PrState> permittedStatesEcnashment = new List<PrState> { PrState.EncashmentFailed, PrState.ReadyToWork };

            var prState = PaymentsReceiver.State;
            if (!permittedStatesEcnashment.Contains(prState))
            {
                Logger.Info("Текущее состояние модуля не позволяет произвести инкассацию");
                return false;
            }

            // The cassette counts as removed only when the validator reports CassetteRemoved. If no
            // validator is registered, this check is skipped entirely.
            var cashValidator = DependencyManager.Resolve<ICashValidator>();
            if ((cashValidator != null) && (cashValidator.CurrentState != ValidatorState.CassetteRemoved))
            {
                if (encashWithoutCassette)
                {
                    Logger.Warn("Кассета не снята");
                }
                else
                {
                    Logger.Info("Кассета не снята, инкассация не может быть произведена");
                    return false;
                }
            }

            // Zero means no open cassette is recorded, so there is nothing to reconcile or close.
            var cassetteId = PaymentContextManager.LastOpenCassetteId;
            if (cassetteId == 0)
            {
                Logger.Info("В БД не найдена открытая кассета. Инкассация не может быть произведена");
                return false;
            }

            // One timestamp is taken here and reused for the server record and the local close, so
            // both sides store the same removal time.
            var dtRemoved = DateTime.UtcNow;
            //сверка кассеты с сервером
            try
            {
                // The open cassette is stamped with the collector and removal time before it is
                // sent. The server call must succeed before anything is closed locally.
                var cassette = PaymentContextManager.LastOpenCassette;
                cassette.RemovedBy = userId;
                cassette.TimeRemoved = dtRemoved;

                Logger.DebugFormat("Сверка кассеты №{0} c сервером...", cassetteId);
                using (var pc = ConnectionManager.PaymentsService)
                {
                    pc.CloseCassette(cassette);
                }
                Logger.DebugFormat("Сверка кассеты №{0} успешна. Проведение инкассации", cassetteId);
            }
            catch (Exception ex)
            {
                // Any failure, including connection errors, aborts the collection here. This
                // happens before CloseCassette, so the terminal and server do not disagree about
                // which cassette is open.
                Logger.DebugFormat("Сверка кассеты №{0} неуспешна.", cassetteId);
                Logger.Error(ex.Message, ex);
                return false;
            }

            // The local close returns the id of the cassette it closed, and the receipt is printed
            // for that id.
            cassetteId = PaymentContextManager.CloseCassette(userId, dtRemoved);
            Logger.InfoFormat("Кассета #{0} закрыта", cassetteId);

            if (printEncashmentCheck)
                PrintEncashCheck(userId, userName, userLogin, cassetteId);

            // Clearing the EncashmentFailed error flag is the last step. It is reached only when
            // reconciliation succeeded.
            PaymentsReceiver.SetErrorType(PR_ERROR_TYPE.EncashmentFailed, false);

            Logger.Info("Инкассация выполнена успешно");
            return true;
        }

        /// <summary>
        /// Builds the receipt through the XML check printer instead of the physical printer and
        /// converts its collected text to HTML. No printer-state check is made on this path.
        /// </summary>
        public string GetEncashCheckForEmail(long cassetteId, int userId, string userName, string userLogin)
        {
            var xmlPrint = DependencyManager.Resolve<IXmlCheckPrint>();
            PrintEncashCheck(xmlPrint, userName, userLogin, cassetteId);
            var html = EncashmentCheckToHtmlConverter.ToHtml(xmlPrint.Text);
            Logger.Info("Инкассационного чек успешно преобразован");
            return html;
        }

        /// <summary>
        /// Reprints the receipt for the most recently recorded cassette, for example after the
        /// collection has already closed it.
        /// </summary>
        public bool PrintEncashCheck(int userId, string userName, string userLogin)
        {
            var cassetteId = PaymentContextManager.LastCasetteId;
            return PrintEncashCheck(userId, userName, userLogin, cassetteId);
        }

        /// <summary>
        /// Returns false only when the printer is not ready or the cassette id is 0. When a
        /// PrinterException reaches the catch below, it is logged and recorded, and the method
        /// still returns true.
        /// </summary>
        public bool PrintEncashCheck(int userId, string userName, string userLogin, long cassetteId)
        {
            Logger.InfoFormat("Печать инкассационного чека. Инкассатор {0}({1})", userName, userLogin);

            // Checked first, so nothing is built or sent when the printer is not online.
            if (PaymentsReceiver.PrinterState != PrinterState.PrinterStateOnline)
            {
                Logger.Info("Принтер не готов к печати, инкассационной чек не может быть напечатан");
                return false;
            }

            try
            {
                if (cassetteId == 0)
                {
                    Logger.Info("В БД не найдена кассета. Печать инкассационного чека не может быть произведена");
                    return false;
                }

                PaymentContextManager.GetCassetteBillsInfo(cassetteId);

                var checkPrint = DependencyManager.Resolve<ICheckPrint>();
                PrintEncashCheck(checkPrint, userName, userLogin, cassetteId);
                Logger.Info("Печать инкассационного чека выполнена успешно");
            }
            catch (PrinterException ex)
            {
                // The failure is recorded in the event log. The receiver is put into a printer
                // error state only when the settings do not allow working without a printer.
                Logger.ErrorFormat("{0}. Статус: {1}", ex.Message, ex.StatusCode);
                EventManager.AddToEventLog(EventSource.Software, EventCode.PrinterSoftwareError, null);
                if (!Settings.PrintersSettings.WorkWithoutPrinter)
                    PaymentsReceiver.SetErrorType(PR_ERROR_TYPE.PrinterError, true);
            }
            return true;
        }

        /// <summary>
        /// Builds the receipt from three context values and prints it on the given printer. A
        /// PrinterException is logged and rethrown to the caller; all other exceptions are logged
        /// and swallowed here, so callers never see template failures from this method.
        /// </summary>
        private void PrintEncashCheck(ICheckPrint checkPrint, string userName, string userLogin, long cassetteId)
        {
            var encashmentCheckFactory = DependencyManager.Resolve<IEncashmentCheckFactory>();
            // The factory receives the cassette id, collector name and login under these keys. It
            // throws InvalidContextParamsException if they do not fit the template.
            var contextParamNamesForValidation = new StringDictionary() {
                    { "cassette_id", cassetteId.ToString() },
                    { "user_name", userName },
                    { "user_login", userLogin }
                };

            try
            {
                CheckToPrint checkToPrint = encashmentCheckFactory.Create(contextParamNamesForValidation);
                
                // Several copies are printed only when the multiple-receipt flag is on and the
                // count is positive. For example, with the flag on and a count of 3 the loop
                // prints three copies. With the flag on and a count of 0 the else branch prints a
                // single copy.
                if(Settings.PrintersSettings.PrintMultipleEncashmentChecks && Settings.PrintersSettings.EncashCheckCount > 0)
                {
                    for (int i = 0; i < Settings.PrintersSettings.EncashCheckCount; i++)
                    {
                        Logger.InfoFormat("Печать чека инкассации #{0}...", i+1);
                        checkPrint.PrintCheck(PaymentsReceiver.Printers,
                                                checkToPrint.Template, checkToPrint.Parameters, true, false, true, true);
                        Logger.InfoFormat("Печать чека инкассации #{0} закончена", (i+1));
                    }

                }
                else
                {
                    Logger.Info("Печать чека инкассации...");
                    checkPrint.PrintCheck(PaymentsReceiver.Printers,
                            checkToPrint.Template, checkToPrint.Parameters, true, false, true, true);
                    Logger.Info("Печать чека инкассации закончена");
                }
            }
            catch (PrinterException ex)
            {
                // A printer error can stop the loop part way through, so some copies may already
                // have been printed when this is logged.
                Logger.ErrorFormat("{0}. Статус: {1}", ex.Message, ex.StatusCode);
                throw;
            }
            catch (InvalidContextParamsException ex)
            {
                Logger.ErrorFormat("{0}. Параметры: {1}", ex.Message, ex.ContextParams);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }
        #endregion
    }
}
