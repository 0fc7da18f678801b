/*
 * The program's IUIManager, the modules' way to the screen. Every call is passed to the static
 * UIDispatcher on the UI thread, since the client services, the payments sender and the requisites
 * validator call it from worker threads as well. Attach makes it hand the requisites validator's
 * results and the payments receiver's errors to the page on screen, also on the UI thread.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using Dispatcher.Context;
using Garvifen.Common.BusinessObjects;
using Interfaces.ClientService;
using Interfaces.PaymentReceiver;
using Interfaces.RequisitesValidation;
using Interfaces.UI;
using Interfaces.UI.Interfaces;

namespace Dispatcher.Helpers
{
    internal class UIManager : IUIManager
    {
        /// <summary>
        /// Диспетчер UI-потока
        /// </summary>
        private readonly System.Windows.Threading.Dispatcher dispatcher;

        public UIManager(System.Windows.Threading.Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     Передавать странице на экране результаты проверки реквизитов и ошибки приемника платежей
        /// </summary>
        public void Attach(IRequisitesValidator requisitesValidator, IPaymentsReceiver paymentsReceiver)
        {
            // Posted rather than waited for: the validator and the receiver raise these events on
            // their own threads, and the page's reaction may need them again.
            if (requisitesValidator != null)
                requisitesValidator.ValidationChanged += (sender, e) => dispatcher.BeginInvoke(new Action(() =>
                {
                    var page = ScreenPage;
                    if (page != null)
                        page.ValidationChanged(e.Result);
                }));
            if (paymentsReceiver != null)
                paymentsReceiver.StateError += (sender, e) => dispatcher.BeginInvoke(new Action(() =>
                {
                    var page = ScreenPage;
                    if (page != null)
                        page.PaymentsReceiverStateError();
                }));
        }

        private void OnUIThread(Action action)
        {
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }

        public void LoadPage(string page)
        {
            OnUIThread(() => UIDispatcher.LoadPage(page));
        }

        public void LoadStartPage()
        {
            OnUIThread(UIDispatcher.LoadStartPage);
        }

        public void LoadServiceDisabledPage()
        {
            OnUIThread(UIDispatcher.ShowServiceDisabledMessage);
        }

        public void LoadServicesPage()
        {
            OnUIThread(UIDispatcher.LoadServicesPage);
        }

        public void LoadGroup(int groupId)
        {
            OnUIThread(() => UIDispatcher.LoadGroup(groupId));
        }

        public void CloseDialog()
        {
            OnUIThread(UIDispatcher.CloseDialogWindow);
        }

        public void OpenButtonView(ButtonInfo button)
        {
            OnUIThread(() => UIDispatcher.OpenButtonView(button));
        }

        public void ShowValidationWindow()
        {
            OnUIThread(UIDispatcher.ShowValidationWindow);
        }

        public void ShowServiceDisabledMessage()
        {
            OnUIThread(UIDispatcher.ShowServiceDisabledMessage);
        }

        /// <summary>
        ///     Перечитать группы и услуги страниц сервисов (после обновления с сервера)
        /// </summary>
        public void UpdateServiceView()
        {
            OnUIThread(() =>
            {
                ServiceContext.ServicesContext.Update();
                ServiceContext.MultipleServicesContext.Update();
            });
        }

        /// <summary>
        ///     Клиент на экране: на любой странице, кроме стартовой и страницы сервисов
        /// </summary>
        public bool IsUserActive
        {
            get { return !UIDispatcher.IsClearPage(UIDispatcher.CurrentPage); }
        }

        public IPage ScreenPage
        {
            get { return UIDispatcher.ScreenPage; }
        }

        public void ShowMessageBox(UIElement box)
        {
            OnUIThread(() => UIDispatcher.ShowMessageBox(box));
        }

        public void ShowNote(string uid)
        {
            OnUIThread(() => UIDispatcher.ShowNote(uid));
        }

        /// <summary>
        ///     Показать реквизиты услуги
        /// </summary>
        public void ShowRequisitesBox(IClientService clientService)
        {
            if (clientService != null)
                OnUIThread(() => UIDispatcher.ShowTextMessageBox(clientService.DisplayData, 60));
        }

        [Obsolete]
        public void NotifyScreenContentChanged()
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs("ScreenPage"));
        }

        public void ShowTextMessageBox(int tagUid)
        {
            OnUIThread(() => UIDispatcher.ShowTextMessageBox(tagUid));
        }
    }
}
