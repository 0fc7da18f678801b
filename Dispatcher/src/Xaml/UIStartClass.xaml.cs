/*
 * Start screen that hands over to the configured start page once the payments receiver is idle.
 * This happens at once on load if the receiver is already idle; otherwise the view model is bound
 * and the page waits for the StateIdle event.
 */
using System;
using System.Windows.Controls;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Helpers;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Map;
using Utilities;

namespace Dispatcher.Xaml
{
	/// <summary>
	/// Стартовая страница, первоначально загружает стартовую страницу.
	/// </summary>
	public partial class UIStartClass
	{
		#region Конструктор

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="UIStartClass"/>.
		/// </summary>
		public UIStartClass()
		{
			InitializeComponent();
			ModuleContext.PaymentsReceiver.StateIdle += OnStateIdle;
		}

		#endregion

		#region Методы

		protected override void OnPageLoaded()
		{
			if (ModuleContext.PaymentsReceiver.State == PrState.Idle)
			{
				OnStateIdle(null, null);
			}
			else
			{
				var viewModel = new UIStartVM();
				DataContext = viewModel;
			}

			base.OnPageLoaded();
		}

		/// <summary>
		/// Unsubscribes itself first, so the start page loads only once, even when called directly
		/// from OnPageLoaded.
		/// </summary>
		private void OnStateIdle(object sender, EventArgs e)
		{
			ModuleContext.PaymentsReceiver.StateIdle -= OnStateIdle;
			// The receiver raises StateIdle on its own thread; pages change on the UI thread.
			Dispatcher.BeginInvoke(new Action(LoadStartPage));
		}

		private void LoadStartPage()
		{
			try
			{
				UIDispatcher.LoadStartPage();
			}
			catch (Exception _exception)
			{
				Logger.Error(_exception);
			}
		}

		/// <summary>
		/// Обнуление таймера 
		/// </summary>
		public override void TimerTimeout()
		{
			// On idle timeout only the language returns to default; the screen itself stays.
			ModuleContext.LanguageContext.ChangeLanguageToDefault();
		}

		#endregion

		#region События

		private void UIStartUnloaded(object sender, System.Windows.RoutedEventArgs e)
		{
			// Removing the handler on unload stops a page that is no longer shown from loading the
			// start page later.
			ModuleContext.PaymentsReceiver.StateIdle -= OnStateIdle;
		}

		#endregion
	}
}
