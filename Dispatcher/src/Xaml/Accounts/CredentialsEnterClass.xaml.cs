/*
 * Code-behind and view model for the account-number entry page. Typed input flows through the
 * Content setter, which copies each new value into DisplayData and EnteredValue, and EnteredValue
 * copies it on into AccountNumber. Next is enabled only while both IsComplete and IsAgreed hold.
 * Next then branches to the phone-number page or starts requisites validation.
 */
using Dispatcher.Controls;
using Dispatcher.Controls.Inputs;
using System;
using System.Windows;
using Dispatcher.Controls.Panels;
using System.Windows.Input;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;

namespace Dispatcher.Xaml.Accounts
{
	/// <summary>
	/// Interaction logic for CredentialsEnter.xaml
	/// </summary>
	public partial class CredentialsEnterClass
	{

		public CredentialsEnterClass()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Runs the base initialization first, then CloseKioskLock, then attaches the cached view
		/// model for this page as DataContext.
		/// </summary>
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			RequisitesValidator.CloseKioskLock();

			DataContext = VariableCachedData.ModelFor<CredentialsEnterVM>();
		}

		/// <summary>
		/// Cancelling the dialog leaves this page for the default page with the service.
		/// </summary>
		protected override void DialogReject(object sender)
		{
			UIDispatcher.LoadDefaultPageWithService();
		}

	}

	public class CredentialsEnterVM : PageVM
	{
		#region public fields

		private bool _isComplete;
		/// <summary>
		/// Next stays disabled until something sets this to true; the setter raises a change only
		/// when the value differs.
		/// </summary>
		public bool IsComplete
		{
			get { return _isComplete; }
			set
			{
				if (_isComplete != value)
				{
					_isComplete = value;
					NotifyPropertyChanged("IsComplete");
				}
			}
		}

		private string _content = string.Empty;
		/// <summary>
		/// Only a changed value cascades, so re-entering the same text does not reassign
		/// DisplayData, EnteredValue or AccountNumber.
		/// </summary>
		public string Content
		{
			get { return _content; }
			set
			{
				if (_content != value)
				{
					_content = value;
					DisplayData = value;
					EnteredValue = value;
					NotifyPropertyChanged("Content");
				}
			}
		}

		private string _enteredValue;
		public string EnteredValue
		{
			get { return _enteredValue; }
			set
			{
				if (_enteredValue != value)
				{
					_enteredValue = value;
					AccountNumber = value;
					NotifyPropertyChanged("EnteredValue");
				}

			}
		}

		private bool _isAgreed;
		public bool IsAgreed
		{
			get { return _isAgreed; }
			set
			{
				if (_isAgreed != value)
				{
					_isAgreed = value;
					NotifyPropertyChanged("IsAgreed");
				}
			}
		}
		#endregion

		#region public commands

		private ICommand _nextCommand;
		public ICommand NextCommand
		{
			get
			{
				return _nextCommand
					?? (_nextCommand = new RelayCommand(
						ExecuteNext,
						CanExecuteNext));
			}
		}

		private bool CanExecuteNext(object o)
		{
			return IsComplete && IsAgreed;
		}

		/// <summary>
		/// The service setting defaults to false when absent, so validation starts directly unless
		/// the phone step is switched on.
		/// </summary>
		private void ExecuteNext(object o)
		{
			if (ServiceDictionary.GetValue("NeedEnterPhoneNumber",false))
			{
				UIDispatcher.LoadPhoneEnterPage();
			}
			else
				RequisitesValidator.BeginValidate();
		}
		#endregion

		/// <summary>
		/// The agreement starts accepted, so Next then depends only on IsComplete.
		/// </summary>
		public CredentialsEnterVM()
		{
			IsAgreed = true;
		}

	}
}
