/*
 * A pop-up numeric keyboard for a payment amount, in one of two modes. The customer either types
 * the amount to pay and commission is added, or types the cash total and commission is taken out
 * of it. Commission and limits come from the client service manager's current item. Every PaySum
 * change notifies all three sums and checks them again against the service minimum and maximum,
 * and an error message disables Apply. ShowKeyboard picks the mode from "ShowTotal", and Apply
 * stores the amounts on the current item.
 */
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Containers;
using Dispatcher.Controls.Inputs;
using Dispatcher.Context;
using Interfaces.UI.Interfaces;
using System.Collections.Generic;
using System.Windows;
using Garvifen.Common.BusinessObjects;

namespace Dispatcher.AnimationKeyboards
{
	/// <summary>
	/// Логика взаимодействия для MoneyInputKeyboard.xaml
	/// </summary>
	public partial class MoneyInputKeyboard : PopupContainer, IAnimatableKeyboard
	{
		private decimal paySum;
		private decimal totalSum;
		private string errorText;
		private string message;
		/// <summary>
		/// Mode flag set by AttachTextBoxes; it decides how ComissionSum and TotalSum are computed.
		/// </summary>
		private bool isTotalCashInput;
		private Visibility totalAmountEnterVisibility;
		private bool applyButtonEnabled;
		
		public MoneyInputKeyboard()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Сумма к внесению
		/// </summary>
		public decimal PaySum
		{
			get { return paySum; }
			set
			{
				paySum = value;
				UpdateUI();
			}
		}

		/// <summary>
		/// Сумма комиссии
		/// </summary>
		public decimal ComissionSum
		{
			get
			{
				// In total mode the commission is computed from the cash entered, otherwise from
				// the amount to pay.
				if (isTotalCashInput)
					return ModuleContext.ClientServiceManager.CurrentItem.CommissionByCashSum(TotalSum);
				return ModuleContext.ClientServiceManager.CurrentItem.CommissionByPaySum(PaySum);
			}
		}

		/// <summary>
		/// Общая сумма к оплате (включая комиссию)
		/// </summary>
		public decimal TotalSum
		{
			get
			{
				// Total mode returns the stored total, while pay mode adds the commission to
				// PaySum.
				if (isTotalCashInput)
					return totalSum;
				return PaySum + ComissionSum;
			}
			set 
			{
				totalSum = value;
				// Derives the amount to pay from the total. For example, a total of 100 with a
				// commission of 3 gives a PaySum of 97, and the PaySum setter then checks 97
				// against the limits.
				PaySum = totalSum - ModuleContext.ClientServiceManager.CurrentItem.CommissionByCashSum(value);
			}
		}

		private void UpdateUI()
		{
			this.NotifyPropertyChanged("PaySum");
			this.NotifyPropertyChanged("ComissionSum");
			this.NotifyPropertyChanged("TotalSum");

			UpdateErrorState();
		}

		/// <summary>
		/// Текст ошибки
		/// </summary>
		public string ErrorText
		{
			get { return errorText; }
			set
			{
				if (errorText != value)
				{
					errorText = value;
					this.NotifyPropertyChanged("ErrorText");
				}
				// Runs even when the text is unchanged, so Apply is enabled exactly when there is
				// no error.
				ApplyButtonEnabled = string.IsNullOrEmpty(errorText);
			}
		}

		/// <summary>
		/// Возможные действия доступны
		/// </summary>
		public bool ApplyButtonEnabled
		{
			get { return applyButtonEnabled; }
			set
			{
				if (applyButtonEnabled != value)
				{
					applyButtonEnabled = value;
					this.NotifyPropertyChanged("ApplyButtonEnabled");
				}
			}
		}

		/// <summary>
		/// Обновляет состояние "ПРИНЯТЬ/ОТМЕНА" и показывает ошибку, если есть
		/// </summary>
		private void UpdateErrorState()
		{
			var errorMessage = string.Empty;

			var serviceInfo = ModuleContext.ClientServiceManager.CurrentItem.Service;
			var languageContext = ModuleContext.LanguageContext;
			// The maximum is checked first, so only one message is shown. A null limit skips that
			// check.
			if (serviceInfo.Service.PayMax != null && PaySum > serviceInfo.Service.PayMax.Value)
			{
				errorMessage = string.Format(languageContext.Translate(381), serviceInfo.Service.PayMax.Value);
			}
			else if (serviceInfo.Service.PayMin != null && PaySum < serviceInfo.Service.PayMin.Value)
			{
				errorMessage = string.Format(languageContext.Translate(380), serviceInfo.Service.PayMin.Value);
			}

			ErrorText = errorMessage;
		}

		/// <summary>
		/// Строка приветствия
		/// </summary>
		public string Message
		{
			get { return message; }
			set
			{
				message = value;
				this.NotifyPropertyChanged("Message");
			}
		}

		/// <summary>
		/// Видимость поля для ввода общей суммы со сдачей
		/// </summary>
		public Visibility TotalAmountEnterVisibility
		{
			get
			{
				return totalAmountEnterVisibility;
			}
			set
			{
				if (totalAmountEnterVisibility != value)
				{
					totalAmountEnterVisibility = value;
					this.NotifyPropertyChanged("TotalAmountEnterVisibility");
				}
			}
		}

		public IBaseInput AttachControl { get; set; }

		private void AttachTextBoxes(bool showTotal)
		{
			isTotalCashInput = showTotal;
			if (showTotal)
			{
				// Resets both sums, since PaySum is derived from this total.
				TotalSum = 0;
				Numpad.AttachedControl = TotalSumInput;
				Message = ModuleContext.LanguageContext.Translate(1018);
			}
			else
			{
				PaySum = 0;
				Numpad.AttachedControl = PaySumInput;
				Message = ModuleContext.LanguageContext.Translate(1042);
			}
			
			TotalAmountEnterVisibility = showTotal ? Visibility.Visible : Visibility.Collapsed;
		}

		public void ShowKeyboard(IBaseInput attachedControl, Dictionary<string, object> parameters = null)
		{
			// At this point isTotalCashInput still holds the previous mode.
			PaySum = 0;
			var showTotal = false;

			if (parameters != null && parameters.ContainsKey("ShowTotal"))
			{
				// The cast throws if the value is null or not a bool.
				showTotal = (bool)parameters["ShowTotal"];
			}

			AttachTextBoxes(showTotal);
			Visibility = Visibility.Visible;
            AttachControl = attachedControl;
			Logger.InfoFormat("Отображение всплывающей клавиатуры [{0}]", Message);
		}

		public void HideControl()
		{
            Logger.InfoFormat("Скрытие клавиатуры [{0}]", Message);
			// Clears whichever input the numpad is bound to in the current mode.
			Numpad.AttachedControl.ClearAll();
			Visibility = Visibility.Collapsed;
		}

		private void ApplyClick(object sender, RoutedEventArgs e)
		{
			if (!isTotalCashInput)
			{
				// In total mode UserMoneyInput is left untouched, while UserMoneyCash always
				// receives TotalSum.
				ModuleContext.ClientServiceManager.CurrentItem.UserMoneyInput = PaySum;
			}
			ModuleContext.ClientServiceManager.CurrentItem.UserMoneyCash = TotalSum;
			Logger.InfoFormat("Сохранение введенной информации [{0}] => {1}", Message, TotalSum);
			HideControl();
		}

		private void CancelClick(object sender, RoutedEventArgs e)
		{
			HideControl();
		}
	}
}
