/*
 * Cart page for paying several services together. LbxMain lists the manager's services, with an
 * add-service entry at the end. TotalSum is recomputed from each service's UserMoneyCash whenever
 * the service list changes. Back walks the services from the end to find a page to return to,
 * removing services that have none. Next needs all money received; it then moves delivery services
 * to the end, resets unfixed amounts and opens payment receipt.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dispatcher.Controls.Buttons;
using Dispatcher.Controls.Commands;
using Dispatcher.Context;
using Dispatcher.Helpers;
using Interfaces;
using Interfaces.ClientService;
using Garvifen.Common.BusinessObjects;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.MultiplyServices
{
    /// <summary>
    /// Interaction logic for MultiplyServices.xaml
    /// </summary>
    public partial class MultiplyServicesPage : Controls.Page
    {
        /// <summary>
        /// Backing field for TotalSum; it changes only through the setter, which raises
        /// notifications only on a real change.
        /// </summary>
        private decimal _totalSum;

        public RelayCommand DeleteListItem
        {
            get;
            private set;
        }

        public MultiplyServicesPage()
        {
            InitializeComponent();
            ClientServiceManager.ClientServices.ListChanged += ClientServicesOnListChanged;
            DeleteListItem = new RelayCommand(DeleteClientService);
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Computes the first total directly, before any ListChanged event has fired.
            ClientServicesOnListChanged(null, null);
        }

        private void ClientServicesOnListChanged(object sender, ListChangedEventArgs listChangedEventArgs)
        {
            // Nullable amounts are summed and null amounts are skipped. For example, 100, null and
            // 50.5 give 150.5.
            TotalSum = Context.ModuleContext.ClientServiceManager.ClientServices.Sum(x => x.UserMoneyCash) ?? 0;
        }

        private void DeleteClientService(object param)
        {
            // Only IClientService items are removed. The "ButtonAddService" string entry fails the
            // cast and is left alone.
            var service = param as IClientService;
            if (service != null)
            {
                LbxMain.Items.Remove(param);
                ClientServiceManager.RemoveVariable(service);
            }
        }

        private void BackClick(object sender, RoutedEventArgs e)
        {
            if (ClientServiceManager.IsDefaultState)
            {
                UIDispatcher.GoToPreviousPage();
            }
            else
            {
                var servicesCount = ClientServiceManager.ClientServices.Count;
                if (servicesCount == 0)
                {
                    UIDispatcher.LoadStartPage();
                }
                else if (servicesCount == 1 && !ClientServiceContext.IsMultiService && !ClientServiceManager.LastItem.IsFixedPrice)
                {
                    UIDispatcher.LoadValidationPage();
                }
                else
                {
                    // Tries the last service each time. It uses that service's validation page, or
                    // else marks it invalid and uses its entry page. A service with neither is
                    // removed and the loop retries the new last one. For example, with three
                    // services where the last has no page, that service is removed and the second
                    // is tried.
                    bool back = false;
                    while (!back && ClientServiceManager.ClientServices.Count > 0)
                    {
                        ClientServiceManager.CurrentIndex = ClientServiceManager.LastItemIndex;
                        var lastItem = ClientServiceManager.LastItem;
                        var page = Context.ModuleContext.ClientServiceContext.GetValidationPage(lastItem);
                        if (string.IsNullOrEmpty(page))
                        {
                            lastItem.IsValid = false;
                            page = lastItem.EntryPage;
                        }
                        if (!string.IsNullOrEmpty(page))
                        {
                            back = true;
                            UIDispatcher.LoadPage(page);
                        }
                        else
                        {
                            ClientServiceManager.RemoveVariable(lastItem);
                        }
                    }

                    // Every service was removed without finding a page, so the customer goes to
                    // the start page.
                    if (!back)
                    {
                        UIDispatcher.LoadStartPage();
                    }
                }
            }
        }

        private void NextClick(object sender, RoutedEventArgs e)
        {
            if (ClientServiceManager.ClientServices.Count == 1)
            {
                // A lone service is marked as delivery, so DefLastServPreparePay below moves it
                // into place and resets it.
                ClientServiceManager.CurrentItem.IsDelivery = true;
            }

            if (ClientServiceManager.AllMoneyReceived)
            {
                DefLastServPreparePay();
                UIDispatcher.LoadPaymentReceivePage();
            }
            else
            {
                // Payment cannot start until every service has its money entered; the user is
                // shown a message instead.
                UIDispatcher.ShowTextMessageBox(1219, 20);
            }
        }

        /// <summary>
        /// For each delivery service, an amount that is not a fixed price is cleared to null, and
        /// the service is swapped with LastItem unless it is already at LastItemIndex. For example,
        /// [A(delivery), B, C] becomes [C, B, A].
        /// </summary>
        private void DefLastServPreparePay()
        {
            for (int i = 0; i < ClientServiceManager.ClientServices.Count; i++)
            {
                if (ClientServiceManager.ClientServices[i].IsDelivery)
                {
                    if (!(ClientServiceManager.ClientServices[i].IsFixedPrice))
                    {
                        ClientServiceManager.ClientServices[i].UserMoneyCash = null;
                        ClientServiceManager.ClientServices[i].UserMoneyInput = null;
                    }
                    if (i != ClientServiceManager.LastItemIndex)
                    {
                        var tmp = ClientServiceManager.ClientServices[i];
                        var tmp2 = ClientServiceManager.LastItem;
                        ClientServiceManager.ClientServices[i] = tmp2;
                        ClientServiceManager.LastItem = tmp;
                    }
                }
            }
        }

        private void MoneyCashClick(object sender, RoutedEventArgs e)
        {
            var fe = e.OriginalSource as FrameworkElement;
            if (fe != null)
            {
                // The clicked element's DataContext is the list item the template was applied to.
                var item = fe.DataContext as IClientService;
                if (item != null)
                {
                    ClientServiceManager.CurrentItem = item;
                    // Fixed-price and delivery services get no keyboard, but they still become the
                    // current item.
                    if (!item.IsFixedPrice && !item.IsDelivery)
                    {
                        UIDispatcher.ShowMoneyInputKeyboard(false);
                    }
                }
            }
        }

        public decimal TotalSum
        {
            get { return _totalSum; }
            set
            {
                if (value != _totalSum)
                {
                    _totalSum = value;
                    NotifyPropertyChanged("TotalSum");
                    // TotalSumString is derived from TotalSum, so it is notified together with it.
                    NotifyPropertyChanged("TotalSumString");
                }
            }
        }

        public string TotalSumString
        {
            // Formats with two decimals in the ConverterHelper culture. For example, 150.5 becomes
            // "150.50".
            get { return TotalSum.ToString("N2", ConverterHelper.Culture); }
        }

        protected override void DialogAccept(object sender)
        {
            // Unlike NextClick, this skips DefLastServPreparePay and shows no message when money
            // is missing.
            if (ClientServiceManager.AllMoneyReceived)
            {
                UIDispatcher.LoadPaymentReceivePage();
            }
        }

        protected override void OnPageLoaded()
        {
            StatisticAccounter.Add(StatisticTypes.MultiPay_ButtonNext, 1);
            if (ClientServiceManager.IsDefaultState)
            {
                // In the default state no services are listed and Next stays disabled; only the
                // add-service entry appears.
                Next.IsEnabled = false;
            }
            else
            {
                // Invalid services are removed before the list is filled, so they never reach the
                // cart.
                ClientServiceContext.RemoveInvalidServices();
                foreach (var clientService in ClientServiceManager.ClientServices)
                {
                    LbxMain.Items.Add(clientService);
                }
            }
            // Added last so the add-service entry always follows the services.
            LbxMain.Items.Add("ButtonAddService");

            base.OnPageLoaded();
        }
    }
}
