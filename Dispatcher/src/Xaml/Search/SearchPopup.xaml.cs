/*
 * Popup form of the service search: it wires a search view model to the page's keyboard and text
 * box, records a search statistic for the popup location, and loads whichever service the user
 * clicks in the results.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Helpers;
using Dispatcher.DataContexts.StatisticContext;
using Garvifen.Common.BusinessObjects;

namespace Dispatcher.Xaml.Search
{
    /// <summary>
    /// Interaction logic for SearchPopup.xaml
    /// </summary>
	// ReSharper disable once UnusedMember.Global
    public partial class SearchPopup
    {
        public SearchPopup()
        {
            InitializeComponent();

            DataContext = new SearchPageVM { Keyboard = KeyBoard, TextBox = TbxSearch };

            StatisticAccounter.Add(StatisticTypes.ServiceSearch, (int)ServiceSearchLocation.Popup, 0);

            // Catches the Clicked routed event from any child control; only clicks whose source is
            // bound to a SearchItem are acted on and marked handled.
            AddHandler(BaseControl.ClickedEvent, new RoutedEventHandler(ServiceButtonClicked));
        }

        private void ServiceButtonClicked(object sender, RoutedEventArgs e)
        {
            var clickedElement = e.OriginalSource as FrameworkElement;
            var item = clickedElement?.DataContext as SearchItem;
            if (item == null)
            {
                return;
            }

            e.Handled = true;
            // Fetches the service info again by ID instead of using the item's copy. A template
            // context clears the client services, while a nonzero current service ID passes the
            // fetched service to ClientServiceManager.AddService before it is loaded as current.
            var service = DBContext.ServiceManager.GetServiceInfo(item.ServiceInfo.Service.ServiceID);

            Logger.DebugFormat("Загрузка сервиса №{0} через поиск", service.Service.ServiceID);

            if (ClientServiceContext.IsTemplate)
            {
                ClientServiceManager.Clear();
            }
            else if (ClientServiceContext.CurrentServiceID != 0)
            {
                ClientServiceManager.AddService(service);
            }

            // Payments started from the popup are tagged with the cash box source.
            ClientServiceContext.LoadService(service);
            // ReSharper disable once RedundantCast
            ClientService.PaymentSource = (PaymentSource)PaymentSource.CashBox;
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.ShowDialogWindow("MultiplyServices/MultiplyServicesShow");
        }
    }
}
