/*
 * Shows a fetched payment batch as a list of client services, checks each selected one and pays
 * the valid ones together. On initialization it reads the batch that the entry page stored under
 * "payment_batch" and builds SourceList from it. It then checks the selected items in the
 * background, which fills _validatedList. The Next command stays disabled until every selected
 * item has passed. If the user edits the list, ListChanged is set, so the next press checks the
 * items again instead of paying. Dialog accept and reject use _isNotFoundShown to tell the message
 * about services that were not found apart from later dialogs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls.Panels;
using Dispatcher.Helpers;
using Interfaces.ClientService;
using Garvifen.Common.BusinessObjects;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.PaymentBatch
{
	public partial class PaymentsList
	{
		public bool ListChanged { get; private set; }
		public bool ValidationInProgress { get; private set; }

		public int SelectedServicesAmount
		{
			// Intersect keeps only validated items that are still in the list. For example, if
			// three items are validated and the user then deselects one, the count is 2.
			get { return _validatedList.Intersect(SourceList).Count(s => s.IsUserSelected && !s.IsMarkedAsInvalid); }
		}

		public BindingList<IClientService> SourceList
		{
			get { return _sourceList; }
		}

		public RelayCommand EditServiceCommand
		{
			get
			{
				// The can-execute test always returns true, so any row can be edited, including
				// rows marked invalid.
				return _editServiceCommand ?? (_editServiceCommand = new RelayCommand(
					o => UIManager.ShowRequisitesBox(o as IClientService), o => true));
			}
		}

		public ICommand NextButtonCommand
		{
			// WPF asks CanExecute again when requery is suggested, which ValidateInner triggers
			// when it finishes.
			get { return _nextButtonCommand ?? (_nextButtonCommand = new RelayCommand(PayServicesExecute, CanExecuteNextButtonCommand)); }
		}

		public PaymentsList()
		{
			InitializeComponent();
			DataContext = this;
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			// If no batch was stored, the list stays empty and no validation runs.
			var payments = Variables.ValueFor<List<Payment>>("payment_batch");
			if (!(payments is null)) {
				LoadServices(payments);
				// Passing false means nothing is shown afterwards. The run only fills
				// _validatedList so that Next can become enabled.
				Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action) (() => ValidateInner(false)));
			}

			// The handler is attached after LoadServices, so the initial adds do not set
			// ListChanged.
			SourceList.ListChanged += ServiceListChanged;
		}

		private void ServiceListChanged(object sender, ListChangedEventArgs e)
		{
			NotifyPropertyChanged("SourceList");
			NotifyPropertyChanged("SelectedServicesAmount");
			ListChanged = true;
		}

		private void PayServicesExecute(object obj)
		{
			ValidationInProgress = true;
			if (ListChanged) {
				// This check passes false, so no result is shown now. The next press, with
				// ListChanged cleared, goes to ShowValidationResult.
				ValidateInner(false);
			} else {
				ShowValidationResult();
			}
			ValidationInProgress = false;
		}

		private bool CanExecuteNextButtonCommand(object obj)
		{
			// Any selected item missing from _validatedList disables Next, for example an item the
			// user selected after the last check.
			var notValidatedItems = SourceList.Where(o => o.IsUserSelected).Except(_validatedList).ToArray();
			return !ValidationInProgress && notValidatedItems.Length == 0 && SelectedServicesAmount != 0;
		}

		private void LoadServices(IEnumerable<Payment> payments)
		{
			SourceList.Clear();
			var notFound = new List<Payment>();
			foreach (var payment in payments) {
				var serviceInfo = DBContext.ServiceManager.GetServiceInfo(payment.ServiceID);
				if (serviceInfo != null) {
					var service = ClientServiceManager.CreateVariable(serviceInfo);
					service.SetFixedPrice(payment.PayAmount);
					service.IsUserSelected = true;
					service.PaymentSource = PaymentSource.PaymentBatch;
					service.UtmTags = payment.UtmTags;
					service.FillServiceVariable(payment.Properties);

					// An amount that fails its check deselects the item and flags it, which keeps
					// it out of the totals, the checks and the payment.
					if (!service.IsMoneyAmountValid()) {
						service.IsUserSelected = false;
						service.IsMarkedAsInvalid = true;
					}
					SourceList.Add(service);
				} else {
					notFound.Add(payment);
				}
			}
			// With nothing missing, the flag is set at once, so DialogAccept pays. Otherwise the
			// flag stays false until the first accept closes the message.
			if (notFound.IsEmpty()) {
				_isNotFoundShown = true;
			} else {
				ShowNotFoundServices(notFound);
			}
		}

		private void ShowNotFoundServices(IEnumerable<Payment> payments)
		{
			var sb = new StringBuilder();
			sb.AppendLine(LanguageContext.Translate(1670));
			foreach (var payment in payments) {
				sb.AppendLine(string.Format(LanguageContext.Translate(1671), payment.ServiceID, payment.PayAmount.ToString("F")));
				if (payment.Properties != null) {
					foreach (var prop in payment.GetParameterDictionary()) {
						var key = prop.Key.Localize();
						var value = prop.Value;
						sb.AppendFormat("\t" + "{0}: {1}" + "\r\n", key, value);
					}
				}
			}
			UIDispatcher.ShowTextMessageBox(sb.ToString(), 60);
		}

		private void ShowNotValidatedServices(IEnumerable<IClientService> payments)
		{
			var sb = new StringBuilder();
			sb.AppendLine(LanguageContext.Translate(1673));
			foreach (var payment in payments) {
				// A missing input amount is shown as 0.
				sb.AppendLine(string.Format(LanguageContext.Translate(1671), payment.Service.Name, payment.UserMoneyInput.GetValueOrDefault().ToString("N2")));
				if (payment.Properties != null) {
					foreach (var v in payment.Variables) {
						var key = v.Name.Localize();
						var value = v.Value;
						sb.AppendFormat("{0} {1}\r\n", key, value);
					}
				}
			}
			sb.AppendLine(LanguageContext.Translate(1674));
			UIDispatcher.ShowTextMessageBox(sb.ToString(), 30);
		}

		/// <summary>
		/// Runs on the UI thread: posted at Background priority from OnInitialized, or called from
		/// PayServicesExecute. The UI manager shows and closes the validation window.
		/// </summary>
		private void ValidateInner(bool show)
		{
			UIManager.ShowValidationWindow();
			_validatedList.Clear();
			var selected = SourceList.Where(o => o.IsUserSelected);
			foreach (var payment in selected) {
				var result = RequisitesValidator.Validate(payment);
				// A null result counts as a failure.
				if ((result != null) && result.ValidateResult) {
					_validatedList.Add(payment);
				}
			}
			if (show) {
				ShowValidationResult();
			}
			ListChanged = false;
			// The requery is posted to the UI thread at Send priority.
			Dispatcher.BeginInvoke(DispatcherPriority.Send, (Action) CommandManager.InvalidateRequerySuggested);
			UIManager.CloseDialog();
		}

		private void ShowValidationResult()
		{
			var notValidatedItems = SourceList.Where(o => o.IsUserSelected).Except(_validatedList).ToArray();
			// For three listed items all selected: 0 failing pays, 3 failing shows the single
			// message, and 1 or 2 failing lists them. When some items are unselected, the failing
			// count can never equal the list count.
			if (notValidatedItems.Length == 0) {
				PayValidatedServices();
			} else if (notValidatedItems.Length == SourceList.Count) {
				UIDispatcher.ShowTextMessageBox(1672);
			} else {
				ShowNotValidatedServices(notValidatedItems);
			}
		}

		private void PayValidatedServices()
		{
			try {
				if (SourceList.IsEmpty()) {
					UIDispatcher.ShowTextMessageBox(1681);
					return;
				}

				// The item that was current before the batch services are added is read first, so
				// that this item is the one removed afterwards.
				var loadedService = ClientServiceManager.CurrentItem;
				var validatedServices = _validatedList.Intersect(SourceList);
				foreach (var service in validatedServices) {
					if (service.IsUserSelected && !service.IsMarkedAsInvalid) {
						ModuleContext.ClientServiceManager.AddVariable(service);
					}
				}
				ModuleContext.ClientServiceManager.RemoveVariable(loadedService);

				UIDispatcher.LoadMultipleServicesPage();
			} catch (Exception e) {
				Logger.Error(e);
			}
		}

		/// <summary>
		/// False until the not-found message is dismissed, or from the start when every service was
		/// found.
		/// </summary>
		private bool _isNotFoundShown;

		private RelayCommand _editServiceCommand;
		private RelayCommand _nextButtonCommand;
		/// <summary>
		/// Holds the items that passed the latest check. It is cleared at the start of each run.
		/// </summary>
		private readonly BindingList<IClientService> _validatedList = new BindingList<IClientService>();
		private readonly BindingList<IClientService> _sourceList = new BindingList<IClientService>();

		protected override void DialogAccept(object sender)
		{
			// The first accept only closes the not-found message; each later accept pays.
			if (!_isNotFoundShown) {
				_isNotFoundShown = true;
			} else {
				PayValidatedServices();
			}
		}

		protected override void DialogReject(object sender)
		{
			// Rejecting the not-found message returns to the code entry page; later rejects do
			// nothing here.
			if (_isNotFoundShown == false) {
				UIDispatcher.LoadPage("PaymentBatch/Enter", false, false);
			}
		}
	}
}
