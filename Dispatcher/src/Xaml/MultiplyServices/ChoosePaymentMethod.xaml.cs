/*
 * Lets the customer pick a payment method. Buttons for methods missing from
 * AvailablePaymentMethods are disabled. Checking any PaymentMethodButton stores its method and
 * goes straight to the payment page. GoNext does the same with the current value, which starts as
 * Cash.
 */
using System.Linq;
using Dispatcher.Controls;
using Dispatcher.Controls.Buttons;
using Dispatcher.Helpers;
using Garvifen.Common.BusinessObjects;
using Utilities;
using PaymentMethod = Garvifen.Common.BusinessObjects.PaymentMethod;

namespace Dispatcher.Xaml.MultiplyServices
{
	public partial class ChoosePaymentMethod : Page
	{
		private PaymentMethod paymentMethod;

		public ChoosePaymentMethod()
		{
			InitializeComponent();
			// Presetting Cash makes CanGoNext true before any button is pressed.
			PaymentMethod = PaymentMethod.Cash;
		}

		protected override void OnInitialized(System.EventArgs e)
		{
		    var methodButtons = ButtonHost.Children.OfType<PaymentMethodButton>();
			var paymentMethods = ClientServiceContext.AvailablePaymentMethods;

		    foreach (var methodButton in methodButtons)
		    {
                methodButton.IsEnabled = paymentMethods.Contains(methodButton.PaymentMethod);
		    }

			// A single handler on the page catches Checked events bubbling up from every toggle
			// button below it; PaymentMethodSelected ignores sources that are not
			// PaymentMethodButton.
			AddHandler(System.Windows.Controls.Primitives.ToggleButton.CheckedEvent, new System.Windows.RoutedEventHandler(PaymentMethodSelected));
			base.OnInitialized(e);
		}

		private void PaymentMethodSelected(object sender, System.Windows.RoutedEventArgs routedEventArgs)
		{
			var src = routedEventArgs.OriginalSource as PaymentMethodButton;
			if (src != null)
			{
                PaymentMethod = src.PaymentMethod;
				LoadPaymentPage();
			}
		}

		/// <summary>
		/// The setter raises both notifications on every assignment, even an unchanged one, because
		/// CanGoNext is derived from this value.
		/// </summary>
		public PaymentMethod PaymentMethod
		{
			get { return paymentMethod; }
			set
			{
				paymentMethod = value;
				NotifyPropertyChanged("CanGoNext");
				NotifyPropertyChanged("PaymentMethod");
			}
		}

		public bool CanGoNext 
		{
			get { return PaymentMethod != PaymentMethod.Undefined; }
		}

		private void LoadPaymentPage()
		{
			ClientServiceContext.PayMethod = PaymentMethod;
			UIDispatcher.LoadPaymentReceivePage();
		}

		private void GoNext(object sender, System.Windows.RoutedEventArgs e)
		{
			LoadPaymentPage();
		}
	}

    class PaymentMethodButton : System.Windows.Controls.RadioButton
    {
        public PaymentMethod PaymentMethod { get; set; }
    }
}
