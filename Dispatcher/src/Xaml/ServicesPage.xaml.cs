/*
 * Services screen that shows service groups from the shared ServicesPageContext. Clicks that
 * bubble up from any BaseControl inside are filtered for service buttons, and language changes
 * refresh the group list while the page is loaded. The back action and the idle timeout step back
 * through button view, the selected group and the start page.
 */
using System.Windows.Controls;
using Dispatcher.Context;
using Dispatcher.PageContext;
using Garvifen.Common.BusinessObjects;
using Dispatcher.Helpers;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using System.ComponentModel;
using Dispatcher.Controls.Buttons;

namespace Dispatcher.Xaml
{
	public partial class ServicesPage
	{
		#region Fields

		/// <summary>
		/// Shared instance, so group selection and view mode are kept in the context rather than in
		/// the page.
		/// </summary>
		private readonly ServicesPageContext context = ServiceContext.ServicesContext;

		private readonly RoutedEventHandler serviceButtonClickedHandler;

		#endregion

		#region Constructors

		public ServicesPage()
		{
			InitializeComponent();

			// Kept in a field so that the same delegate can be removed later.
			serviceButtonClickedHandler = new RoutedEventHandler(ServiceButtonClicked);
			AddHandler(BaseControl.ClickedEvent, serviceButtonClickedHandler);
		}

		~ServicesPage()
		{
			RemoveHandler(BaseControl.ClickedEvent, serviceButtonClickedHandler);
		}

		#endregion

		#region Methods

		private void ServiceButtonClicked(object sender, RoutedEventArgs routedEventArgs)
		{
			var senderButton = routedEventArgs.OriginalSource as ServiceButton;
			if (senderButton != null)
				UIDispatcher.ShowService(senderButton, false);
		}

		protected override void OnPageLoaded()
		{
			LanguageContext.PropertyChanged += InstancePropertyChanged;
			base.OnPageLoaded();
		}

		protected override void OnPageUnloaded()
		{
			LanguageContext.PropertyChanged -= InstancePropertyChanged;
			base.OnPageUnloaded();
		}

		private void InstancePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Refreshing makes the group items render again with texts in the new language.
			if (e.PropertyName == LanguageContext.BindablePath)
				GroupsListBox.Items.Refresh();
		}

		/// <summary>
		/// Обнуление таймера 
		/// </summary>
		public override void TimerTimeout()
		{
			// When Services is not the start page, the base timeout applies. When it is, the page
			// stays and resets to the default language, no selected group and list view.
			if (UIDispatcher.StartPage != "Services")
			{
				base.TimerTimeout();
				return;
			}

			LanguageContext.ChangeLanguageToDefault();
			context.ResetGroup();
			context.IsButtonView = false;
		}

		private void SwitchToServices(object sender, RoutedEventArgs e)
		{
		    // If ReturnFromButtonView handles the step, nothing else runs. Otherwise a selected
		    // category group is reset, and failing that the start page loads.
		    if (context.ReturnFromButtonView()) return;

		    if (context.IsCategoryGroupSelected)
		    {
                context.ResetGroup(); return;
		    }

		    UIDispatcher.LoadStartPage();
		}

		private void GroupsListBoxMouseDown(object sender, MouseButtonEventArgs e)
		{
			context.IsButtonView = false;
		}

		private void LoadMultiServicePage(object sender, RoutedEventArgs e)
		{
			// Adds a ServicesCaption statistic entry, passing 1 and zero, before the multi-service
			// page opens.
			StatisticAccounter.Add(StatisticTypes.ServicesCaption, 1, decimal.Zero);
			UIDispatcher.LoadMultipleServicesPage();
		}

		#endregion
	}
}
