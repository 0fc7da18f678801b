/*
 * Base page control for terminal screens. It registers styled dependency properties for navigation
 * buttons, the countdown and layout flags, and routes dialog answers and validation results to
 * overridable hooks. On Loaded it starts the dispatcher timer and then calls OnPageLoaded. On
 * Unloaded it detaches both handlers, passes every display requisite to the client service and
 * then calls OnPageUnloaded. Subclasses override the Dialog*, Validation*, TimerTimeout and
 * PaymentsReceiverStateError hooks; the defaults log, show validation messages or navigate through
 * UIDispatcher.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Interfaces.Event.Dialog;
using Interfaces.UI;
using Interfaces.UI.Interfaces;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Validation;
using Dispatcher.Controls.Base;
using Dispatcher.Helpers;
using Utilities;
using Utilities.ExtensionHelpers;
using MarkupExtensions;
using ValidationResult = Garvifen.Common.BusinessObjects.Validation.ValidationResult;

namespace Dispatcher.Controls
{
	public class Page : PageBase, IPage, ITimeoutNotifiable
	{
		/// <summary>
		/// Default value of the Timeout dependency property; every page starts with it unless
		/// Timeout is set.
		/// </summary>
		private const int TIMER_TIMEOUT = 46;

		#region Dependency properties

		#region NavigationButtons

		/// <summary>
		/// Every dependency property below reports changes through
		/// BaseContentControl.PropertyChangedCallback. The collection defaults are null so that the
		/// constructor can give each page its own instance, because a collection placed in the
		/// metadata would be shared by all pages.
		/// </summary>
		public static readonly DependencyProperty NavigationButtonsProperty =
			DependencyProperty.Register("NavigationButtons",
					typeof(ObservableCollection<Button>),
					typeof(Page),
					new PropertyMetadata(null, BaseContentControl.PropertyChangedCallback));

		public ObservableCollection<Button> NavigationButtons
		{
			get
			{
				return (ObservableCollection<Button>)GetValue(NavigationButtonsProperty);
			}
			set
			{
				SetValue(NavigationButtonsProperty, value);
			}
		}

		#endregion

		#region Timeout

		public static readonly DependencyProperty TimeoutProperty =
			DependencyProperty.Register("Timeout",
					typeof(int),
					typeof(Page),
					new PropertyMetadata(TIMER_TIMEOUT, BaseContentControl.PropertyChangedCallback));

		public int Timeout
		{
			get
			{
				return (int)GetValue(TimeoutProperty);
			}
			set
			{
				SetValue(TimeoutProperty, value);
			}
		}

		#endregion

		#region ShowTimer

		public static readonly DependencyProperty ShowTimerProperty =
			DependencyProperty.Register("ShowTimer",
					typeof(bool),
					typeof(Page),
					new PropertyMetadata(true, BaseContentControl.PropertyChangedCallback));

		public bool ShowTimer
		{
			get
			{
				return (bool)GetValue(ShowTimerProperty);
			}
			set
			{
				SetValue(ShowTimerProperty, value);
			}
		}

		#endregion

		#region NextButtonEnabled

		/// <summary>
		/// Starts false, so the next button stays disabled until a page enables it.
		/// </summary>
		public static readonly DependencyProperty NextButtonEnabledProperty =
			DependencyProperty.Register("NextButtonEnabled",
					typeof(bool),
					typeof(Page),
					new PropertyMetadata(false, BaseContentControl.PropertyChangedCallback));

		public bool NextButtonEnabled
		{
			get
			{
				return (bool)this.GetValue(NextButtonEnabledProperty);
			}
			set
			{
				SetValue(NextButtonEnabledProperty, value);
			}
		}

		#endregion

		#region DisplayRequisites

		public static readonly DependencyProperty DisplayRequisitesProperty =
			DependencyProperty.Register("DisplayRequisites",
					typeof(ObservableCollection<ServiceDisplayRequisite>),
					typeof(Page),
					new PropertyMetadata(null, BaseContentControl.PropertyChangedCallback));

		public ObservableCollection<ServiceDisplayRequisite> DisplayRequisites
		{
			get
			{
				return (ObservableCollection<ServiceDisplayRequisite>)GetValue(DisplayRequisitesProperty);
			}
			set
			{
				SetValue(DisplayRequisitesProperty, value);
			}
		}

		#endregion

		#region ShowBankInfo

		/// <summary>
		/// The bank info, header, footer and full-screen flags all default to true; a page hides a
		/// part by setting its flag to false.
		/// </summary>
		public static readonly DependencyProperty ShowBankInfoProperty =
			DependencyProperty.Register("ShowBankInfo",
					typeof(bool),
					typeof(Page),
					new PropertyMetadata(true, BaseContentControl.PropertyChangedCallback));

		public bool ShowBankInfo
		{
			get
			{
				return (bool)GetValue(ShowBankInfoProperty);
			}
			set
			{
				SetValue(ShowBankInfoProperty, value);
			}
		}

		#endregion

		#region ShowHeader

		public static readonly DependencyProperty ShowHeaderProperty =
			DependencyProperty.Register("ShowHeader",
					typeof(bool),
					typeof(Page),
					new PropertyMetadata(true, BaseContentControl.PropertyChangedCallback));

		public bool ShowHeader
		{
			get
			{
				return (bool)GetValue(ShowHeaderProperty);
			}
			set
			{
				SetValue(ShowHeaderProperty, value);
			}
		}

		#endregion

		#region ShowFooter

		public static readonly DependencyProperty ShowFooterProperty =
			DependencyProperty.Register("ShowFooter",
					typeof(bool),
					typeof(Page),
					new PropertyMetadata(true, BaseContentControl.PropertyChangedCallback));

		public bool ShowFooter
		{
			get
			{
				return (bool)GetValue(ShowFooterProperty);
			}
			set
			{
				SetValue(ShowFooterProperty, value);
			}
		}

		#endregion

		#region FullScreen

		public static readonly DependencyProperty FullScreenProperty =
			DependencyProperty.Register("FullScreen",
					typeof(bool),
					typeof(Page),
					new PropertyMetadata(true, BaseContentControl.PropertyChangedCallback));

		public bool FullScreen
		{
			get
			{
				return (bool)GetValue(FullScreenProperty);
			}
			set
			{
				SetValue(FullScreenProperty, value);
			}
		}

		#endregion

		#endregion

		/// <summary>
		/// Backing field for CurrentValidationResult; assign it through the property so that
		/// bindings are notified.
		/// </summary>
		private ValidationResult currentValidationResult;

		static Page()
		{
			// This OverrideMetadata call tells the system that this element wants to provide a style that is different than its base class.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(Page), new FrameworkPropertyMetadata(typeof(Page)));
		}

		public Page()
		{
			Loaded += PageLoaded;
			Unloaded += PageUnloaded;

			// Each page gets fresh collections here. PageUnloaded iterates DisplayRequisites and
			// relies on it having been set.
			NavigationButtons = new ObservableCollection<Button>();

			DisplayRequisites = new ObservableCollection<ServiceDisplayRequisite>();
		}

		/// <summary>
		/// Results other than OK, Accept and Reject fall through the switch and are ignored.
		/// OriginalSource is passed on as the sender.
		/// </summary>
		void IPage.HandleDialogResult(DialogEventArgs args)
		{
			object sender = args.OriginalSource;
			switch (args.Result) {
				case DialogResult.OK:
					DialogOK(sender);
					break;
				case DialogResult.Accept:
					DialogAccept(sender);
					break;
				case DialogResult.Decline:
					DialogReject(sender);
					break;
			}
		}

		private void PageLoaded(object sender, RoutedEventArgs e)
		{
			// A failure to start the timer is logged and does not stop OnPageLoaded from running.
			try {
				UIDispatcher.StartTimer(null);
			}
			catch (Exception excp) {
				Logger.Error("Ошибка при загрузке страницы", excp);
			}

			OnPageLoaded();
		}

		private void PageUnloaded(object sender, RoutedEventArgs e)
		{
			// Both handlers are detached on the first unload, so this page runs its load and
			// unload logic only once.
			Loaded -= PageLoaded;
			Unloaded -= PageUnloaded;
			
			// Requisites are handed to the client service one by one, in collection order, before
			// the subclass hook runs.
			var requisites = DisplayRequisites;
			
			if (!requisites.IsEmpty()) {
				
				var clientService = ClientService;
				
				foreach (var requisite in requisites) {
					clientService.SetDisplayRequisite(requisite);
				}
			}

			OnPageUnloaded();
		}

		protected virtual void OnPageLoaded()
		{
		}

		protected virtual void OnPageUnloaded()
		{
		}

		/// <summary>
		/// The work of a [UIThread] mark, which has no weaver here: the devices and the payments
		/// receiver raise their events on their own threads, so a handler called there is passed
		/// to the page's thread (true) instead of running on (false).
		/// </summary>
		protected bool Redispatched<T>(Action<object, T> handler, object sender, T e)
		{
			if (CheckAccess())
				return false;
			Dispatcher.BeginInvoke(handler, sender, e);
			return true;
		}

		#region Dialog events handlers

		/// <summary>
		/// The default dialog hooks only log at debug level; a page that shows a dialog overrides
		/// the answers it expects.
		/// </summary>
		protected virtual void DialogOK(object sender)
		{
			Logger.DebugFormat("Не назначенное событие OK от {0}", sender);
		}

		protected virtual void DialogAccept(object sender)
		{
			Logger.DebugFormat("Не назначенное событие Accept от {0}", sender);
		}

		protected virtual void DialogReject(object sender)
		{
			Logger.DebugFormat("Не назначенное событие Reject от {0}", sender);
		}

		#endregion

		#region TimerTimeout

		/// <summary>
		/// Part of ITimeoutNotifiable; by default the page returns to the default page.
		/// </summary>
		public virtual void TimerTimeout()
		{
			UIDispatcher.LoadDefaultPage();
		}

		#endregion

		#region PaymentsReceiverStateError

		public virtual void PaymentsReceiverStateError()
		{
			// Sends the terminal back to the UIStart page, with both LoadPage flags set to false.
			UIDispatcher.LoadPage("UIStart", false, false);
		}

		#endregion

		#region Validation results procwssing
		
		public string ValidationMessage 
		{ 
			// Kept in the shared service variables under validate_message. This requires Variables
			// to be non-null, and other pages that read the same key see the same value.
			get { return Variables.ValueFor<string>("validate_message"); }
			set { Variables["validate_message"] = value; }
		}
		
		public ValidationResult CurrentValidationResult
		{
			get
			{
				return currentValidationResult;
			}
			set
			{
				currentValidationResult = value;
				NotifyPropertyChanged("CurrentValidationResult");
			}
		}

		/// <summary>
		/// The result is stored before the switch. Bindings on CurrentValidationResult therefore
		/// update even when the status is none of the three handled ones or when a handler throws.
		/// Exceptions from the handlers are logged and swallowed.
		/// </summary>
		[Dispatcher(null)]
		public virtual void ValidationChanged(ValidationResult result) 
		{
			CurrentValidationResult = result;
			
			try {
				// For example, a Complete status calls ValidationComplete, which by default loads
				// the multiple-services validation page.
				switch (result.Status) {
					case ValidationStatus.Error:
						ValidationError(result.Parameters);
						break;
					case ValidationStatus.Failed:
						ValidationFailed(result.Parameters);
						break;
					case ValidationStatus.Completed:
						ValidationComplete(result.Parameters);
						break;
				}
			} catch (Exception e) {
				Logger.Error(e.Message, e);
			}
		}

		/// <summary>
		/// The defaults show a message for Error and Failed and move on for Complete; the
		/// parameters are ignored unless a subclass overrides the hook.
		/// </summary>
		protected virtual void ValidationError(ValidationParam parameters)
		{
			UIDispatcher.ShowValidationErrorMessage();
		}

		protected virtual void ValidationFailed(ValidationParam parameters)
		{
			UIDispatcher.ShowValidationFailedMessage();
		}

		protected virtual void ValidationComplete(ValidationParam parameters)
		{
			UIDispatcher.LoadMultipleServicesValidationPage();
		}

		#endregion
	}
}
