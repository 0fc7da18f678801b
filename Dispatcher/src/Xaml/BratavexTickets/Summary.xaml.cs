/*
 * Ticket payment summary step: the constructor marks the current client service item valid, and
 * loading copies the ticket_show_0 variable into the service's display data. Back picks a return
 * page from the service's entry page. Next and the accept and OK dialog results all move on
 * through LoadSummaryOrReceivePaymentPage.
 */
using System.Windows;
using Dispatcher.Helpers;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.BratavexTickets
{
    /// <summary>
    /// Interaction logic for Summary.xaml
    /// </summary>
    public partial class SummaryClass
    {
        public SummaryClass()
        {
            InitializeComponent();
            ClientServiceManager.CurrentItem.IsValid = true;
        }

        void BackClick(object sender, RoutedEventArgs e)
        {
            string backlink;
            // The two Enter pages are replaced by a fixed page of their flow; for example an entry
            // page of BratavexUni/Enter goes back to BratavexUni/PhoneEnter, and any other entry
            // page is loaded itself.
            switch (ClientService.EntryPage)
            {
                case ("BratavexTickets/Enter"):
                    backlink = "BratavexTickets/TicketSelect";
                    break;
                case ("BratavexUni/Enter"):
                    backlink = "BratavexUni/PhoneEnter";
                    break;
                default:
                    backlink = ClientService.EntryPage;
                    break;
            }
            UIDispatcher.LoadPage(backlink, false, false);
        }

        void NextClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.LoadSummaryOrReceivePaymentPage();
        }

        protected override void DialogAccept(object sender)
        {
            UIDispatcher.LoadSummaryOrReceivePaymentPage();
        }

        protected override void DialogOK(object sender)
        {
            UIDispatcher.LoadSummaryOrReceivePaymentPage();
        }

        private void SummaryLoaded(object sender, RoutedEventArgs e)
        {
            // DisplayData is overwritten only when the variable exists, so a missing one leaves it
            // unchanged.
            if (Variables.HasVariable("ticket_show_0"))
                ClientService.DisplayData = Variables["ticket_show_0"].SafeString();
        }
    }
}
