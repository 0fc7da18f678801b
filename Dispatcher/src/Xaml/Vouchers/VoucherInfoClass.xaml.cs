/*
 * Shows a voucher payment's description with the service's maximum amount filled in, and moves the
 * customer back or on to validation. The text is built when the page loads and again on each
 * language change, through a handler that is attached on load and detached on unload. Next either
 * opens phone entry or starts validation, never both.
 */
namespace Dispatcher.Xaml.Vouchers
{
    using System.ComponentModel;
    using System.Windows;
    using Dispatcher.Controls;
    using Dispatcher.Controls.Base;
    using Dispatcher.Controls.Helpers;
    using Dispatcher.Helpers;
    using Garvifen.Common.Language;
    using PostSharp.Patterns.Diagnostics;

    /// <summary>
    /// Interaction logic for VoucherInfo.xaml
    /// </summary>
    public partial class VoucherInfoClass : PageWithAgreement
    {
        public VoucherInfoClass()
            : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds the description whenever the language context changes, so the text follows the
        /// chosen language.
        /// </summary>
        void LanguageContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            InitData();
        }

        protected override void OnPageLoaded()
        {
            if (LanguageContext != null)
            {
                LanguageContext.PropertyChanged += new PropertyChangedEventHandler(LanguageContext_PropertyChanged);
            }

            RequisitesValidator.CloseKioskLock(null);

            InitData();

            base.OnPageLoaded();
        }

        protected override void OnPageUnloaded()
        {
            if (LanguageContext != null)
            {
                // A new delegate instance still detaches the handler, because delegates are equal
                // when they share a target and a method.
                LanguageContext.PropertyChanged -= new PropertyChangedEventHandler(LanguageContext_PropertyChanged);
            }

            base.OnPageUnloaded();
        }

        [Log]
        private void InitData()
        {
            string resultString = string.Empty;
            try
            {
                resultString = LanguageContext.Translate((int)LanguageUid.VoucherDescr);

                resultString =
                    string.Format(resultString,
                        (ClientServiceManager.CurrentItem.Service.Service.PayMax ?? 0).ToString("n2"));
                VoucherDescr.SetFormattedText(resultString);
            }
            catch(System.Exception ex)
            {
                Logger.Error(ex.Message, ex);
                VoucherDescr.Text = resultString;
            }
        }

        /// <summary>
        /// Обработчик нажатия на "Back"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BackClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.ReturnFromService();
        }


        /// <summary>
        /// Обработчик нажатия на "Next"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NextClick(object sender, RoutedEventArgs e)
        {
            // The processing message is stored on the client service first, so it is set on both
            // branches below.
            var payInfoMessage = LanguageContext.Translate((int)LanguageUid.PayInformationProcessing);
            ClientService.DisplayData = payInfoMessage;

            if (ServiceParametersProvider.GetValue<bool>("NeedEnterPhoneNumber", false))
            {
                UIDispatcher.LoadPhoneEnterPage();
                // This return keeps validation from starting while the phone page is open.
                return;
            }

            RequisitesValidator.BeginValidate();
        }
    }
}
