/*
 * Opens the event-ticket flow: construction marks the current service item invalid, closes the
 * kiosk lock and fills the description with translation 1300 formatted with the service's maximum
 * payment. Next starts a GetEvents validation whose success loads the ticket-selection page; Back
 * leaves the service and any failure shows the failure message.
 */
using System;
using System.Windows.Controls;
using Dispatcher.Controls;
using Dispatcher.Controls.Helpers;
using Dispatcher.Helpers;
using log4net;


namespace Dispatcher.Xaml.BratavexTickets
{
    /// <summary>
    /// Interaction logic for Enter.xaml
    /// </summary>
    public partial class EnterClass : Dispatcher.Controls.Page
    {
        public EnterClass()
        {
            InitializeComponent();

            ClientServiceManager.CurrentItem.IsValid = false;
            RequisitesValidator.CloseKioskLock();
            InitData();
        }

        private void InitData()
        {
            string text = string.Empty;
            try
            {
                text = Context.ModuleContext.LanguageContext.Translate(1300);
                // PayMax falls back to 0 when absent and is formatted with two decimals and group
                // separators in the current culture, e.g. 1500 appears as 1,500.00 under an
                // English culture.
                text = string.Format(text,
                    ClientServiceManager.CurrentItem.Service.Service.PayMax.GetValueOrDefault(0).ToString("n2"));
                VoucherDescr.SetFormattedText(text);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                // The text shown is whatever was reached: empty if Translate threw, the
                // unformatted template if Format threw.
                VoucherDescr.Text = text;
            }
        }

        private void NextClick(object sender, System.Windows.RoutedEventArgs e)
        {
            RequisitesValidator.BeginValidate(new Garvifen.Common.BusinessObjects.Validation.ValidationParam() { RequestType = "GetEvents" });
        }

        private void BackClick(object sender, System.Windows.RoutedEventArgs e)
        {
            UIDispatcher.ReturnFromService();
        }

        protected override void ValidationError(Garvifen.Common.BusinessObjects.Validation.ValidationParam parameters)
        {
            UIDispatcher.ShowValidationFailedMessage();
        }

        protected override void ValidationFailed(Garvifen.Common.BusinessObjects.Validation.ValidationParam parameters)
        {
            UIDispatcher.ShowValidationFailedMessage();
        }

        protected override void ValidationComplete(Garvifen.Common.BusinessObjects.Validation.ValidationParam parameters)
        {
            UIDispatcher.LoadPage("BratavexTickets/TicketSelect", false);
        }

    }
}
