/*
 * Collects payee and payer requisites for a bank payment order, with an optional fixed amount, and
 * then starts validation. Whether an amount has been entered decides the commission processor and
 * the fixed-price flag. That choice is made again on load, after the sum is cleared and just
 * before leaving. On Next, the destination-name and purpose templates are filled from the entered
 * fields, every field is copied into the variables, and validation starts unless a required amount
 * is missing. GridVisibilityConverter shows or collapses parts of the form from per-key service
 * parameters.
 */
namespace Dispatcher.Xaml.PaymentOrder
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Data;
	using System.Windows.Input;

	using Context;
	using Controls;
	using Controls.Buttons;
	using Controls.Inputs;
	using Controls.Primitive;
	using Helpers;

	using Interfaces;
	using Interfaces.UI.Interfaces;


	using Garvifen.Common.BusinessObjects;
	using Garvifen.Common.BusinessObjects.Validation;

	using global::Utilities;
	using global::Utilities.ExtensionHelpers;

	/// <summary>
	/// Логика взаимодействия для UserEnter.xaml
	/// </summary>
	public partial class UserEnterClass
	{
		#region [ - Constructors - ]

		public UserEnterClass()
		{
			InitializeComponent();
		}

		#endregion

		#region [ - Life cycle - ]

		protected override void OnInitialized(EventArgs e)
		{
			RequisitesValidator.CloseKioskLock();
			// Picks the processor from any amount already on the current item, so a page shown
			// with an amount starts in fixed-price mode.
			EnsureCorrectCommissionProcessor();
			AddHandler(ClearAllButton.ClearedEvent, new RoutedEventHandler(SumClearedTarget));

			base.OnInitialized(e);
		}

		#endregion

		private void EnterAmount()
		{
			// The standard processor is set before the money keyboard opens. The VAT processor is
			// only chosen later, by EnsureCorrectCommissionProcessor, once an amount exists.
			ClientServiceManager.CurrentItem.CommissionProcessor = new CommissionProcessorStandart();
			UIDispatcher.ShowMoneyInputKeyboard();
		}

		private void SumTextBoxMouseUp(object sender, MouseButtonEventArgs e)
		{
			EnterAmount();
		}

		private void SumClearedTarget(object sender, RoutedEventArgs routedEventArgs)
		{
			// Both the cash and the entered amount are cleared, so the
			// EnsureCorrectCommissionProcessor call below falls back to the standard processor
			// with a non-fixed price.
			ClientServiceManager.CurrentItem.UserMoneyCash = null;
			ClientServiceManager.CurrentItem.UserMoneyInput = null;

			EnsureCorrectCommissionProcessor();
		}

		private void EnsureCorrectCommissionProcessor()
		{
			// An entered amount means a fixed price with the VAT processor, and no amount means
			// the standard processor with a free price.
			if (ClientServiceManager.CurrentItem.UserMoneyInput != null)
			{
				ClientServiceManager.CurrentItem.CommissionProcessor = new CommissionProcessorVat();
				ClientServiceManager.CurrentItem.IsFixedPrice = true;
			}
			else
			{
				ClientServiceManager.CurrentItem.CommissionProcessor = new CommissionProcessorStandart();
				ClientServiceManager.CurrentItem.IsFixedPrice = false;
			}
		}

		private void PrepareDestName()
		{
			// With no template in DefaultValue, whatever the user typed is left untouched.
			if (string.IsNullOrEmpty(DestName.DefaultValue))
			{
				return;
			}

			string destName = DestName.DefaultValue;
			// Example: a template "%payer_name%" with PayerName "Ivan" becomes "Ivan".
			destName = destName.Replace("%payer_name%", PayerName.Text);
			destName = destName.Replace("%recipient_name%", RecipientName.Text);
			DestName.Text = destName;
		}

		private void PrepareTranDest()
		{
			if (string.IsNullOrEmpty(TranDest.DefaultValue))
			{
				return;
			}

			string tranDest = TranDest.DefaultValue;
			// Each placeholder is replaced by that field's current text, and placeholders not
			// listed here stay in the text.
			tranDest = tranDest.Replace("%credit_mfo%", CreditMFO.Text);
			tranDest = tranDest.Replace("%tel_number%", Phone.Text);
			tranDest = tranDest.Replace("%payer_name%", PayerName.Text);
			tranDest = tranDest.Replace("%dest_name%", DestName.Text);
			tranDest = tranDest.Replace("%dest_okpo%", DestOKPO.Text);
			tranDest = tranDest.Replace("%credit_account_number%", CreditAccountNumber.Text);
			tranDest = tranDest.Replace("%acc_number%", AgreementID.Text);
			tranDest = tranDest.Replace("%recipient_name%", RecipientName.Text);
			tranDest = tranDest.Replace("%recipient_inn%", RecipientINN.Text);
			TranDest.Text = tranDest;
		}

		private void NextMouseUp(object sender, RoutedEventArgs e)
		{
			// DestName is built first because the purpose template's %dest_name% reads
			// DestName.Text.
			PrepareDestName();
			PrepareTranDest();

			UserVariables["credit_mfo"] = CreditMFO.Text;
			UserVariables["tran_dest"] = TranDest.Text;
			// For optional fields, a non-empty value is stored, while an empty one has its key
			// removed from Variables instead of being stored as empty.
			if (!string.IsNullOrEmpty(AgreementID.Text))
			{
				UserVariables["acc_number"] = AgreementID.Text;
			}
			else
			{
				Variables.Remove("acc_number");
			}
			UserVariables["tel_number"] = Phone.Text;
			UserVariables["payer_name"] = PayerName.Text;
			UserVariables["credit_account_number"] = CreditAccountNumber.Text;
			UserVariables["dest_name"] = DestName.Text;
			UserVariables["dest_okpo"] = DestOKPO.Text;
			if (!string.IsNullOrEmpty(RecipientName.Text))
			{
				UserVariables["recipient_name"] = RecipientName.Text;
			}
			else
			{
				Variables.Remove("recipient_name");
			}
			if (!string.IsNullOrEmpty(RecipientINN.Text))
			{
				UserVariables["recipient_inn"] = RecipientINN.Text;
			}
			else
			{
				Variables.Remove("recipient_inn");
			}

			ClientService.DisplayData = DestName.Text;

			// This runs again just before the amount check, so the processor and the fixed-price
			// flag match the amount entered at this moment.
			EnsureCorrectCommissionProcessor();

			// When RequiresAmount is true and no amount was entered, a message is shown and
			// validation is not started.
			if (ServiceParametersProvider.GetValue<bool>("RequiresAmount", false) && !ClientServiceManager.CurrentItem.UserMoneyInput.HasValue)
			{
				UIDispatcher.ShowTextMessageBox(1687, 30);
				return;
			}

			RequisitesValidator.BeginValidate();
		}

		private void ShowTextKeyboard(object sender, MouseButtonEventArgs e)
		{
			var textInput = sender as ITextInput;
			if (textInput == null)
			{
				return;
			}

			string inputDestString = string.Empty;

			// For the three name fields, the keyboard is offered another visible, non-empty name
			// as a suggestion. The fields are checked in the order PayerName, DestName,
			// RecipientName, skipping the one being edited. Tapping DestName with PayerName "A"
			// offers "A"; tapping PayerName with DestName empty and RecipientName "B" offers "B".
			if (textInput.Name == "DestName" || textInput.Name == "PayerName" || textInput.Name == "RecipientName")
			{
				if (textInput.Name != "PayerName" && PayerName.IsVisible && !string.IsNullOrEmpty(PayerName.Text))
				{
					inputDestString = PayerName.Text;
				}
				else if (textInput.Name != "DestName" && DestName.IsVisible && !string.IsNullOrEmpty(DestName.Text))
				{
					inputDestString = DestName.Text;
				}
				else if (textInput.Name != "RecipientName" && RecipientName.IsVisible && !string.IsNullOrEmpty(RecipientName.Text))
				{
					inputDestString = RecipientName.Text;
				}
			}

			// With no suggestion, including for every other field, the keyboard opens without one.
			if (!string.IsNullOrEmpty(inputDestString))
			{
				UIDispatcher.ShowTextKeyboard(textInput, false, inputDestString);
			}
			else
			{
				UIDispatcher.ShowTextKeyboard(textInput);
			}
		}
	}

	internal class GridVisibilityConverter : IValueConverter
	{
		private readonly IServiceParametersProvider serviceParametersProvider = DependencyManager.Resolve<IServiceParametersProvider>();

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The converter parameter is the service-parameter key for this part of the form.
			string key = parameter.SafeString();

			// Visible when no provider was resolved or when the IsVisible setting for the key is
			// true, and Collapsed otherwise.
			return serviceParametersProvider == null || serviceParametersProvider.GetValue<bool>(key, "IsVisible", true)
					   ? Visibility.Visible
				       : Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The binding is one-way only.
			throw new NotSupportedException();
		}
	}
}
