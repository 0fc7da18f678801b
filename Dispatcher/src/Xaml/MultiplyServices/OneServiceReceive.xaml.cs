/*
 * Cash intake for one service. MoneyReceivePage runs the bill acceptor; its hooks enable Pay once
 * the amount may be paid and Back while no money is in. Pay closes the payment; once the receiver
 * reports it closed, the payment summary follows.
 */
using System.Windows;
using Dispatcher.Controls;
using Dispatcher.Helpers;

namespace Dispatcher.Xaml.MultiplyServices
{
    public partial class OneServiceReceive : MoneyReceivePage
    {
        private bool _backBtnEnabled = true;
        private bool _payBtnEnabled;

        public OneServiceReceive()
        {
            InitializeComponent();
        }

        public bool BackBtnEnabled
        {
            get { return _backBtnEnabled; }
            set
            {
                _backBtnEnabled = value;
                NotifyPropertyChanged("BackBtnEnabled");
            }
        }

        public bool PayBtnEnabled
        {
            get { return _payBtnEnabled; }
            set
            {
                _payBtnEnabled = value;
                NotifyPropertyChanged("PayBtnEnabled");
            }
        }

        private void BackClick(object sender, RoutedEventArgs e)
        {
            if (!InBillAcceptance)
            {
                UIDispatcher.ReturnFromPaymentPage();
            }
        }

        private void PayClick(object sender, RoutedEventArgs e)
        {
            CompleteReceive();
        }

        protected override void OnPaymentAllowed()
        {
            PayBtnEnabled = true;
        }

        protected override void PaymentProhibited()
        {
            PayBtnEnabled = false;
        }

        protected override void UpdateButtonsState(bool value)
        {
            BackBtnEnabled = value;
        }

        protected override void OnPaymentOkClosed()
        {
            UIDispatcher.LoadFinalPage(UIDispatcher.FinalPaymentPage);
        }
    }
}
