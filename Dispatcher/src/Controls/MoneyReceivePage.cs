/*
 * Drives cash intake for one payment screen: loading subscribes to the payment receiver's and bill
 * acceptor's events, marks the client context as a cash payment and starts receiving, and
 * unloading detaches the same handlers and completes receiving. Receiver events toggle the back
 * keys, restart the page timer and call empty virtual hooks that subclasses override. Two flags
 * link the flows: ValidatorClosed stops a second completion once the receiver has closed the
 * payment, and TimerTimedout sends a cancel-close to the default page instead of back.
 */
using System;
using System.Linq;
using System.Threading;
using Dispatcher.Aspects;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Buttons;
using Dispatcher.Helpers;
using Interfaces;
using Interfaces.CashValidator;
using Interfaces.PaymentReceiver;
using Interfaces.PaymentReceiver.Event;

namespace Dispatcher.Controls
{
    public class MoneyReceivePage : Page, IMoneyReceivePage
    {
        /// <summary>
        /// Set by either close event from the receiver, so CompleteReceive stops asking the
        /// receiver to finish a payment it has already closed.
        /// </summary>
        protected bool ValidatorClosed;
        /// <summary>
        /// Set only in TimerTimeout and never cleared here, so every later cancel-close on this
        /// instance goes to the default page.
        /// </summary>
        protected bool TimerTimedout;

        /// <summary>
        /// Empty hook run when the receiver allows payment; subclasses override these four hooks to
        /// update their own controls.
        /// </summary>
        protected virtual void OnPaymentAllowed() { }

        protected virtual void UpdateButtonsState(bool value) { }

        protected virtual void OnPaymentOkClosed() { }

        protected virtual void PaymentProhibited() { }

        /// <summary>
        /// Each handler attached here must be detached in OnPageUnloaded with the same name; a
        /// handler left attached would keep firing after the page is gone.
        /// </summary>
        protected override void OnPageLoaded()
        {
            base.OnPageLoaded();

            var paymentsReceiver = Context.ModuleContext.PaymentsReceiver;
            if (paymentsReceiver != null)
            {
                paymentsReceiver.ValidatorIdle += InstanceValidatorIdle;
                paymentsReceiver.ValidatorBusy += InstanceValidatorBusy;
                paymentsReceiver.PaymentAllowed += InstancePaymentAllowed;
                paymentsReceiver.PaymentProhibited += InstancePaymentProhibited;
                paymentsReceiver.PaymentOkClosed += InstancePaymentOkClosed;
                paymentsReceiver.PaymentCancelClosed += InstancePaymentCancelClosed;
                paymentsReceiver.BillIncorrect += PaymentsReceiverBillIncorrect;
                paymentsReceiver.BillAccepted += InstanceBillAccepted;
                paymentsReceiver.BillStackingComplete += Instance_BillStackingComplete;
            }
            else
            {
                Logger.Warn("Модуль PaymentsReceiver не найден");
            }

            var validator = Context.ModuleContext.CashValidator;
            if (validator != null)
            {
                validator.CassetteRemoved += OnValidatorCassetteRemoved;
                validator.BillStacked += ValidatorOnBillStacked;
            }
            else
            {
                Logger.Fatal("Купюроприемник не найден");
            }

            // Marks the chosen payment method as cash before intake starts; skipped when there is
            // no client service context.
            if (ClientServiceContext != null) ClientServiceContext.PayMethod = Garvifen.Common.BusinessObjects.PaymentMethod.Cash;

            // Intake starts only after all handlers are attached, so no early receiver event is
            // missed.
            BeginReceive();
        }

        protected override void OnPageUnloaded()
        {
            base.OnPageUnloaded();

            var paymentsReceiver = Context.ModuleContext.PaymentsReceiver;
            if (paymentsReceiver != null)
            {
                paymentsReceiver.ValidatorIdle -= InstanceValidatorIdle;
                paymentsReceiver.ValidatorBusy -= InstanceValidatorBusy;
                paymentsReceiver.PaymentAllowed -= InstancePaymentAllowed;
                paymentsReceiver.PaymentProhibited -= InstancePaymentProhibited;
                paymentsReceiver.PaymentOkClosed -= InstancePaymentOkClosed;
                paymentsReceiver.PaymentCancelClosed -= InstancePaymentCancelClosed;
                paymentsReceiver.BillIncorrect -= PaymentsReceiverBillIncorrect;
                paymentsReceiver.BillAccepted -= InstanceBillAccepted;
                paymentsReceiver.BillStackingComplete -= Instance_BillStackingComplete;
            }
            else
            {
                Logger.Warn("Модуль PaymentsReceiver не найден");
            }

            var validator = Context.ModuleContext.CashValidator;
            if (validator != null)
            {
                validator.CassetteRemoved -= OnValidatorCassetteRemoved;
                validator.BillStacked -= ValidatorOnBillStacked;
            }
            else
            {
                Logger.Fatal("Купюроприемник не найден");
            }

            // Runs after the handlers are detached, so the close events this triggers no longer
            // reach this page; it does nothing if the receiver already reported a close.
            CompleteReceive();
        }

        [BackgroundThread]
        private void OnValidatorCassetteRemoved(object sender, EventArgs e)
        {
            Logger.Warn("Касcета извлечена !");
            // The mark's work: the wait runs on a worker thread, not on the validator's, and the
            // page changes on the UI thread.
            ThreadPool.QueueUserWorkItem(o =>
            {
                // Blocks until the receiver's BillStackingHandle is signalled before leaving for
                // the start page; a missing receiver throws here.
                Context.ModuleContext.PaymentsReceiver.BillStackingHandle.WaitOne();
                Dispatcher.BeginInvoke(new Action(() => UIDispatcher.LoadPage("UIStart", false, false)));
            });
        }

        /// <summary>
        /// Pairs with ValidatorOnBillStacked: the acceptor is disabled when a bill is stacked and
        /// enabled again only when the receiver reports stacking complete.
        /// </summary>
        private void Instance_BillStackingComplete(object sender, EventArgs e)
        {
            try
            {
                Context.ModuleContext.CashValidator.Enable(true);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }

        private void ValidatorOnBillStacked(object sender, Interfaces.CashValidator.Events.BillStackedEventArgs billStackedEventArgs)
        {
            try
            {
                Context.ModuleContext.CashValidator.Disable();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }

            // The validator stays disabled here on its own thread, before the receiver reports the
            // stacking complete; the window changes on the UI thread.
            Dispatcher.BeginInvoke(new Action(() => UIDispatcher.MainWindow.HideDialogMessage()));
        }

        private void PaymentsReceiverBillIncorrect(object sender, NominalEventArgs args)
        {
            if (Redispatched(PaymentsReceiverBillIncorrect, sender, args)) return;
            try
            {
                // Inserts the rejected bill's nominal into the translated text; a failure to show
                // it is only logged.
                UIDispatcher.ShowTextMessageBox(string.Format(LanguageContext.Translate(1804), args.Nominal), 20, true, false);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Once a bill is accepted the back keys are disabled and the timer restarted, so the
        /// customer cannot leave with money inside.
        /// </summary>
        [UIThread]
        private void InstanceBillAccepted(object sender, Garvifen.Common.BusinessObjects.PaymentEventArgs e)
        {
            if (Redispatched(InstanceBillAccepted, sender, e)) return;
            SetBackKeysState(false);
            UIDispatcher.StartTimer();
        }

        [UIThread]
        private void InstancePaymentOkClosed(object sender, EventArgs e)
        {
            if (Redispatched(InstancePaymentOkClosed, sender, e)) return;
            ValidatorClosed = true;
            OnPaymentOkClosed();
        }

        /// <summary>
        /// A cancel-close caused by the timer goes to the default page; any other cancel returns
        /// from the payment page.
        /// </summary>
        [UIThread]
        private void InstancePaymentCancelClosed(object sender, EventArgs e)
        {
            if (Redispatched(InstancePaymentCancelClosed, sender, e)) return;
            ValidatorClosed = true;
            if (TimerTimedout)
            {
                UIDispatcher.LoadDefaultPage();
                return;
            }
            UIDispatcher.ReturnFromPaymentPage();
        }

        [UIThread]
        private void InstancePaymentAllowed(object sender, EventArgs e)
        {
            if (Redispatched(InstancePaymentAllowed, sender, e)) return;
            OnPaymentAllowed();
        }

        [UIThread]
        private void InstancePaymentProhibited(object sender, EventArgs e)
        {
            if (Redispatched(InstancePaymentProhibited, sender, e)) return;
            PaymentProhibited();
        }

        [UIThread]
        private void SetBackKeysState(bool value)
        {
            UpdateButtonsState(value);
        }

        [UIThread]
        private void InstanceValidatorBusy(object sender, EventArgs e)
        {
            if (Redispatched(InstanceValidatorBusy, sender, e)) return;
            SetBackKeysState(false);
            UIDispatcher.StartTimer();
            UIDispatcher.CloseDialogWindow();
        }

        /// <summary>
        /// True only when a receiver exists and its validator is in the Stacking state; the pattern
        /// binds the receiver once for both checks.
        /// </summary>
        public bool InBillAcceptance => Context.ModuleContext.PaymentsReceiver is var receiver && receiver != null && receiver.Validator.CurrentState == Interfaces.CashValidator.Enums.ValidatorState.Stacking;

        [UIThread]
        private void InstanceValidatorIdle(object sender, EventArgs e)
        {
            if (Redispatched(InstanceValidatorIdle, sender, e)) return;
            var paymentsReceiver = Context.ModuleContext.PaymentsReceiver;
            // Back keys come back only when nothing is stacking and no cash has been paid; after
            // one bill is paid, PaidCash is above zero and they stay disabled. The timer restarts
            // in every case.
            if (paymentsReceiver != null && !paymentsReceiver.IsBillStackingInProgress && ClientServiceManager.PaidCash == decimal.Zero)
            {
                SetBackKeysState(true);
            }
            UIDispatcher.StartTimer();
        }

        /// <summary>
        /// Exceptions from the receiver are logged and swallowed, so the page still loads if intake
        /// cannot start.
        /// </summary>
        private void BeginReceive()
        {
            try
            {
                var receiver = Context.ModuleContext.PaymentsReceiver;
                if (receiver != null)
                {
                    receiver.BeginReceive();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Force is passed on to the receiver unchanged; TimerTimeout is the only caller here that
        /// sets it.
        /// </summary>
        public void CompleteReceive(bool force = false)
        {
            if (!ValidatorClosed)
            {
                try
                {
                    var receiver = Context.ModuleContext.PaymentsReceiver;
                    if (receiver != null)
                    {
                        receiver.CompleteReceive(force);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message);
                }
            }
        }

        /// <summary>
        /// If any client service has a nonzero PayId, intake is force-completed and the page waits
        /// for the close event to navigate, where TimerTimedout picks the default page; otherwise
        /// it leaves at once.
        /// </summary>
        public override void TimerTimeout()
        {
            TimerTimedout = true;
            var manager = Context.ModuleContext.ClientServiceManager;
            if (manager != null)
            {
                if (manager.ClientServices.Any(r => r.PayId != 0))
                {
                    CompleteReceive(true);
                    return;
                }
            }
            UIDispatcher.LoadDefaultPage();
        }
    }
}
