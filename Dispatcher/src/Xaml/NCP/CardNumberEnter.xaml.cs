/*
 * Card number entry page: creating it switches the payment method to bank card, and unloading it
 * stores the grouped input's text as the NCP card number.
 */
using System.Windows;
using System.Windows.Controls;
using Dispatcher.Context;
using Dispatcher.Controls;
using Garvifen.Common.BusinessObjects;

namespace Dispatcher.Xaml.NCP
{ 
    /// <summary>
    /// Interaction logic for CardNumberEnter.xaml
    /// </summary>
    public partial class CardNumberEnter
    {
        public CardNumberEnter()
        {
            ClientServiceContext.PayMethod = PaymentMethod.BankCard;

            InitializeComponent();
        }

        protected override void OnPageUnloaded()
        {
            NCPContext.CardNumber = GroupedInput.Text;
            base.OnPageUnloaded();
        }
    }
}
