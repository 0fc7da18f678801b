/*
 * View model for the account number entry page. Setting Content copies the value into DisplayData
 * and AccountNumber. Next is enabled only when the entry is complete and agreed, and agreement
 * starts as true. Next either opens phone number entry or starts requisites validation, depending
 * on the NeedEnterPhoneNumber setting, which defaults to false.
 */
using System.Windows.Input;
using Dispatcher.Controls;
using Dispatcher.Helpers;
using Dispatcher.Controls.Commands;

namespace Dispatcher.Xaml.Login
{
	 public class CredentialsEnterVM : PageVM
	 {
		 public CredentialsEnterVM()
		 {
			 // Since _content starts null, this copies a non-null AccountNumber into Content and
			 // DisplayData; a null AccountNumber leaves everything unchanged.
			 Content = AccountNumber;
			 IsAgreed = true;
		 }

		 public string Content
		 {
			 get { return _content; }
			 set
			 {
				 // The equality check stops repeated assignments from raising change notifications
				 // again.
				 if (_content != value)
				 {
					 _content = value;
					 DisplayData = value;
					 AccountNumber = value;
					 NotifyPropertyChanged("Content");
				 }
			 }
		 }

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

		 public ICommand NextCommand
		 {
			 get { return _nextCommand ?? (_nextCommand = new RelayCommand(ExecuteNext, CanExecuteNext)); }
		 }
		
		 private bool CanExecuteNext(object o)
		 {
			 return IsComplete && IsAgreed;
		 }

		 private void ExecuteNext(object o)
		 {
			 if (ServiceDictionary.GetValue("NeedEnterPhoneNumber", false))
				 UIDispatcher.LoadPhoneEnterPage();
			 else
				 RequisitesValidator.BeginValidate();
		 }

		 private string _content;
		 private bool _isComplete;
		 private bool _isAgreed;
		 private ICommand _nextCommand;
	 }
}
