/*
 * Base class for service-menu pages. It tells PaymentsReceiver that the service menu is active
 * while a page is loaded and inactive once it unloads or times out.
 */
using System.Windows;
using Dispatcher.Context;
using Dispatcher.Helpers;
using Dispatcher.ServiceMenu;

namespace Dispatcher.Controls
{
    public class ServiceMenuPage : Page
    {
        #region Static Constructor

        static ServiceMenuPage()
        {
            // Lets a theme style keyed by ServiceMenuPage apply to every derived page.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ServiceMenuPage),
                                                     new FrameworkPropertyMetadata(typeof(ServiceMenuPage)));
        }

        #endregion

        #region Constructor

        public ServiceMenuPage()
        {
            Loaded += ServiceMenuPage_Loaded;
            Unloaded += ServiceMenuPageUnloaded;
        }

        void ServiceMenuPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (ModuleContext.PaymentsReceiver != null)
                ModuleContext.PaymentsReceiver.ServiceMenuActive = true;
        }

        void ServiceMenuPageUnloaded(object sender, RoutedEventArgs e)
        {
            // Detaches itself, so the flag is cleared only once per page instance even if it
            // unloads again.
            Unloaded -= ServiceMenuPageUnloaded;

            if (ModuleContext.PaymentsReceiver != null)
                ModuleContext.PaymentsReceiver.ServiceMenuActive = false;
        }
        #endregion

        #region Overrides

        public override void TimerTimeout()
        {
            if (ModuleContext.PaymentsReceiver != null)
                ModuleContext.PaymentsReceiver.ServiceMenuActive = false;
            // Clears the logged-in collector's session before returning to the start page.
            ServiceMenuContext.Instance.Clear();
            UIDispatcher.LoadPage("UIStart");
        }

        public override void PaymentsReceiverStateError()
        {
        }

        #endregion
    }
}
