/*
 * Shows service groups in a dialog page: clicks from any ServiceButton inside it bubble to one
 * page-level handler that opens the service, the group list and back button drive the shared
 * multiple-services context, and a further button opens search.
 */
using System.Windows;
using System.Windows.Input;
using Dispatcher.Controls;
using Dispatcher.Controls.Buttons;
using Dispatcher.Helpers;
using Dispatcher.PageContext;
using Dispatcher.Xaml.Search;

namespace Dispatcher.Xaml.MultiplyServices
{
    public partial class MultiplyServicesShowClass
    {
        /// <summary>
        /// The delegate is kept so the same instance can be passed to RemoveHandler.
        /// </summary>
        private readonly RoutedEventHandler serviceButtonClickedHandler;
        private readonly ServicesPageContext context = Context.ServiceContext.MultipleServicesContext;

        public MultiplyServicesShowClass()
        {
            InitializeComponent();
            serviceButtonClickedHandler = ServiceButtonClicked;
            // One handler on the page catches the routed Clicked event from every nested control;
            // only clicks whose original source is a ServiceButton are acted on.
            AddHandler(Controls.Base.BaseControl.ClickedEvent, serviceButtonClickedHandler);
        }

        ~MultiplyServicesShowClass()
        {
            RemoveHandler(Controls.Base.BaseControl.ClickedEvent, serviceButtonClickedHandler);
        }

        private void ServiceButtonClicked(object sender, RoutedEventArgs routedEventArgs)
        {
            if (routedEventArgs.OriginalSource is ServiceButton button)
            {
                UIDispatcher.ShowService(button, true);
            }
        }

        /// <summary>
        /// Any press in the group list leaves button view.
        /// </summary>
        private void GroupsListBoxMouseDown(object sender, MouseButtonEventArgs e)
        {
            context.IsButtonView = false;
        }

        /// <summary>
        /// Back first tries to leave button view, then clears a selected category group, and only
        /// with neither closes the dialog.
        /// </summary>
        private void SwitchToServices(object sender, RoutedEventArgs e)
        {
            if (!context.ReturnFromButtonView())
            {
                if (context.IsCategoryGroupSelected)
                {
                    context.ResetGroup();
                }
                else
                {
                    UIDispatcher.CloseDialogWindow();
                }
            }
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            UIManager.ShowMessageBox(new SearchPopup());
        }
    }
}
