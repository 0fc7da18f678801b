/*
 * Payment-number entry page: Next stores the typed number in Variables["paymentID"] only when the
 * input is complete, then opens PaymentInfoResult, which reads that key.
 */
using System.Windows;
using Dispatcher.Context;
using Dispatcher.Helpers;
using Garvifen.Common.BusinessObjects.Archiver;

namespace Dispatcher.Xaml.InfoPages
{
    public partial class PaymentInfoShow
    {
        public PaymentInfoShow()
        {
            InitializeComponent();
        }

        void NextClick(object sender, RoutedEventArgs e)
        {
            if (PaymentNumberEnter.IsComplete)
            {
                Variables["paymentID"] = PaymentNumberEnter.Text;
                UIDispatcher.LoadPage("InfoPages/PaymentInfoResult", false, false);
            }
        }
    }
}
