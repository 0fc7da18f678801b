/*
 * Cash-receipt page for several services. It exposes bindable enabled flags for the Back,
 * main-menu and Pay buttons, which MoneyReceivePage drives through overridden hooks. While the
 * page is loaded it listens for CurrentIndex changes on ClientServiceManager. On each change it
 * scrolls the container so the current service's row comes into view.
 */
using System.ComponentModel;
using System.Windows;
using Dispatcher.Controls;
using Dispatcher.Context;
using Dispatcher.Helpers;

namespace Dispatcher.Xaml.MultiplyServices
{
    /// <summary>
    /// Interaction logic for MultiplyServicesReceive.xaml
    /// </summary>
    public partial class MultiServicesReceive : MoneyReceivePage
    {
        private bool _backBtnEnabled;
        private bool _mainMenuBtnEnabled;
        private bool _payBtnEnabled;

        public MultiServicesReceive()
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

        public bool MainMenuBtnEnabled
        {
            get { return _mainMenuBtnEnabled; }
            set
            {
                _mainMenuBtnEnabled = value;
                NotifyPropertyChanged("MainMenuBtnEnabled");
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
            // Back is ignored while a bill is being accepted.
            if (!InBillAcceptance)
            {
                UIDispatcher.ReturnFromPaymentPage();
            }
        }

        private void PayClick(object sender, RoutedEventArgs e)
        {
            CompleteReceive();
        }

        protected override void OnPageLoaded()
        {
            base.OnPageLoaded();
            // Subscribed on load and removed in OnPageUnloaded, so the handler does not keep
            // firing after the page is gone.
            ClientServiceManager.PropertyChanged += CurrentIndexChanged;
        }

        protected override void OnPaymentAllowed()
        {
            PayBtnEnabled = true;
        }

        protected override void UpdateButtonsState(bool value)
        {
            // The main-menu and Back buttons are always enabled or disabled together.
            MainMenuBtnEnabled = value;
            BackBtnEnabled = value;
        }

        protected override void OnPaymentOkClosed()
        {
            UIDispatcher.LoadFinalPage("MultiplyServices/PaymentSummary");
        }

        protected override void PaymentProhibited()
        {
            PayBtnEnabled = false;
        }

        private void CurrentIndexChanged(object sender, PropertyChangedEventArgs e)
        {
            // The receiver moves to the next service on the bill's thread; the rows are read here.
            if (Redispatched(CurrentIndexChanged, sender, e)) return;
            if (e.PropertyName == "CurrentIndex")
            {
                // The offset is the sum of the heights of all rows above the current index. A row
                // without a generated container counts as 84. For example, with CurrentIndex 2, a
                // first row of 90 and an ungenerated second row, the offset is 174.
                double scrollPosition = 0;
                for (int i = 0; i < ClientServiceManager.CurrentIndex; i++)
                {
                    var item = (FrameworkElement)DisplayItems.ItemContainerGenerator.ContainerFromIndex(i);
                    scrollPosition += item != null ? item.ActualHeight : 84;
                }
                Container.Scroller.ScrollToVerticalOffset(scrollPosition);
            }
        }

        protected override void OnPageUnloaded()
        {
            base.OnPageUnloaded();
            // Unsubscribed after the base unload logic, pairing with the subscription in
            // OnPageLoaded.
            ClientServiceManager.PropertyChanged -= CurrentIndexChanged;
        }
    }
}
