/*
 * Page that pays a preset basket of products. On initialization it reads the "products" variable
 * as a JSON list of Product, turns each product into a fixed-price client service and exposes them
 * through SourceList. The pay button builds a fresh set of services from the same product list and
 * adds them to the module's client service manager. It then removes the item that was current
 * beforehand and opens the payment receive page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Buttons;
using Dispatcher.Controls.Containers;
using Dispatcher.Controls.Keyboards;
using Dispatcher.Helpers;
using Interfaces.ClientService;
using Newtonsoft.Json;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Validation;
using Utilities;
using Utilities.ExtensionHelpers;


namespace Dispatcher.Xaml.MiddlewarePages
{
    public partial class ProductList
    {
        BindingList<IClientService> _sourceList;
        private List<Product> _productList;

        public ProductList()
        {
            InitializeComponent();
            DataContext = this;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            var inputJsonString = Variables.ValueFor<string>("products");
            _productList = JsonConvert.DeserializeObject<List<Product>>(inputJsonString);
            SourceList = new BindingList<IClientService>(LoadServices(_productList));
        }

        public decimal TotalSum
        {
            get
            {
                // The sum reads UserMoneyInput.Value, so every listed service must carry an amount
                // whenever the total is read.
                return SourceList.Sum(x => x.UserMoneyInput.Value);
            }
        }

        public BindingList<IClientService> SourceList
        {
            get
            {
                return _sourceList;
            }
            private set
            {
                // This is a reference comparison, so assigning the same list instance raises no
                // change notification.
                if ( _sourceList == value )
                {
                    return;
                }
                _sourceList = value;
                NotifyPropertyChanged( "SourceList" );
            }
        }

        private List<IClientService> LoadServices( IEnumerable<Product> products )
        {
            var list = new List<IClientService>();
            foreach ( var product in products )
            {
                var serviceInfo = Context.DBContext.ServiceManager.GetServiceInfo( product.ServiceId );
                // Products whose service id returns no service info are skipped, so the result can
                // be shorter than the product list, or empty.
                if ( serviceInfo != null )
                {
                    IClientService clientService = ClientServiceManager.CreateVariable(serviceInfo);
                    // Each service is priced at the product amount and marked as user-selected,
                    // system-sourced and valid before the product's variables and properties are
                    // copied onto it.
                    clientService.SetFixedPrice(product.Amount);
                    clientService.IsUserSelected = true;
                    clientService.PaymentSource = PaymentSource.System;
                    clientService.IsValid = true;

                    clientService.Variables.AddRange(product.Variables);
                    PaymentHelper.FillServiceVariable(clientService, product.Properties);
                     list.Add(clientService);

                }

            }
            return list;
        }

        private void PayValidatedServices(object sender, RoutedEventArgs e)
        {
            // The services are rebuilt from _productList rather than taken from SourceList, so new
            // instances are handed to the manager.
            List<IClientService> list = LoadServices(_productList);
             
            try
            {
                if (list.IsEmpty())
                {
                    UIDispatcher.ShowTextMessageBox(1681, 30);
                    return;
                }

                // The current item is captured before anything is added, so the item removed
                // afterwards is the one that was current on entry.
                var currentServiceCache = ClientServiceManager.CurrentItem;
                foreach (IClientService clientService in list)
                { //добавляем по одному

                    Context.ModuleContext.ClientServiceManager.AddVariable(clientService);
                }
                Context.ModuleContext.ClientServiceManager.RemoveVariable(currentServiceCache);
                UIDispatcher.LoadPaymentReceivePage();

            }
            catch (Exception ex)
            {
                // Any failure is only logged: no navigation happens and the page stays as it is.
                Logger.Error(ex);
            }

        }
    }
}
