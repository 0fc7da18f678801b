/*
 * Base for lottery game pages. On load it shows a confirmation box once per client session,
 * remembered by the "confirmShowed" variable. Unless a subclass turned needJackpotFetch off, it
 * also requests the jackpot in the background. The reply comes through the validation callbacks:
 * success writes "jackpot_amount" into ViewModel.JackpotText, failures and errors for this request
 * are ignored, and all other requests go to the base handlers. Rejecting the dialog leaves the
 * service.
 */
using System.Windows;
using System.Windows.Controls;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Xaml.Lottery.Models;
using Interfaces.ClientService;

namespace Dispatcher.Xaml.Lottery.Base
{
    public class LotteryPage : PageWithAgreement
    {
        protected LotteryVM ViewModel;

        static LotteryPage()
        {
            // Makes the page look up a theme style keyed by LotteryPage rather than the style of
            // its base type.
            DefaultStyleKeyProperty.OverrideMetadata
                (typeof(LotteryPage), new FrameworkPropertyMetadata(typeof(LotteryPage)));
        }

        protected override void OnPageLoaded() {

            IClientServiceContext clientServiceContext = ClientServiceContext;
            if (clientServiceContext != null) {
                if (!clientServiceContext.AllVariables.HasVariable("confirmShowed")) {

                    // The flag is set before the box is shown, so loading the page again in the
                    // same session does not show it again.
                    Variables["confirmShowed"] = true;
                    UIDispatcher.ShowMessageBox("MessageBoxChoise", 1633, null, 25, true);
                }

                // Subclasses set ViewModel in OnInitialized, before this runs, because the reply
                // writes into it.
                if (needJackpotFetch) {
                    //отправка запроса на джекпот, с отключением экрана ожидания операции валидации
                    RequisitesValidator.BeginValidate(new Garvifen.Common.BusinessObjects.Validation.ValidationParam(JackpotRequest) { ShowValidationScreen = false });
                }
            }

            base.OnPageLoaded();
        }

        private const string JackpotRequest = "GetJackpotAmount";

        /// <summary>
        /// Pages that show no jackpot set this to false in OnInitialized, before the page loads and
        /// reads it.
        /// </summary>
        protected bool needJackpotFetch = true;

        protected override void ValidationComplete(Garvifen.Common.BusinessObjects.Validation.ValidationParam parameters)
        {
            if (parameters != null && parameters.RequestType == JackpotRequest) {
                var jackpot = Variables.ValueFor<string>("jackpot_amount");

                ViewModel.JackpotText = jackpot;
            }
            else
                base.ValidationComplete(parameters);
        }

        protected override void ValidationFailed(Garvifen.Common.BusinessObjects.Validation.ValidationParam parameters)
        {
            // Failures of the jackpot request are dropped without logging or a message, and the
            // jackpot text keeps its current value.
            if (parameters == null || parameters.RequestType != JackpotRequest) {
                Logger.Debug(parameters);
                base.ValidationFailed(parameters);
            }
        }

        protected override void ValidationError(Garvifen.Common.BusinessObjects.Validation.ValidationParam parameters)
        {
            if (parameters == null || parameters.RequestType != JackpotRequest) {
                Logger.Debug(parameters);
                base.ValidationError(parameters);
            }
        }

        protected override void DialogReject(object sender)
        {
            UIDispatcher.ReturnFromService();
        }
    }
}
