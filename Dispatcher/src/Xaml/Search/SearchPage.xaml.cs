/*
 * Main-menu form of the service search: it wires a search view model to the page's keyboard and
 * text box, records a search statistic for the common location, and loads the clicked service.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dispatcher.Context;
using Dispatcher.Controls.Buttons;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.DataContexts.StatisticContext;
using Garvifen.Common.BusinessObjects;

namespace Dispatcher.Xaml.Search
{
    /// <summary>
    /// Interaction logic for SearchPage.xaml
    /// </summary>
    public partial class SearchPage
    {
        public SearchPage()
        {
            InitializeComponent();

            DataContext = new SearchPageVM { Keyboard = KeyBoard, TextBox = TbxSearch };

            StatisticAccounter.Add(StatisticTypes.ServiceSearch, (int)ServiceSearchLocation.Common, 0);

            AddHandler(BaseControl.ClickedEvent, new RoutedEventHandler(ServiceButtonClicked));
        }

        private void ServiceButtonClicked(object sender, RoutedEventArgs e)
        {
            var clickedElement = e.OriginalSource as FrameworkElement;
            var item = clickedElement?.DataContext as SearchItem;
            // Acts only on clicks from elements bound to a SearchItem, and marks those handled.
            if (item != null)
            {
                e.Handled = true;

                Logger.DebugFormat(
                    "Загрузка сервиса №{0} через поиск",
                    item.ServiceInfo.Service.ServiceID);

                // Unlike the popup, this loads by ID through the module's client service context
                // without clearing or adding to other services, then tags the payment with the
                // main menu source.
                ModuleContext.ClientServiceContext.LoadService(item.ServiceInfo.Service.ServiceID, false);
                // ReSharper disable once RedundantCast
                ClientService.PaymentSource = (PaymentSource)PaymentSource.MainMenu;
            }
        }
    }
}
