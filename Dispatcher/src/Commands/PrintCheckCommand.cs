/*
 * Lets the customer print the current payment's receipts a limited number of times. The limit
 * comes from the kiosk property MaxPrintedCheckAmount and is read once in the constructor. Each
 * successful print bumps a counter, and once the counter reaches the limit the command disables
 * itself. The command is also disabled while the printer reports any state other than Ok.
 */
using System;
using System.ComponentModel;
using Dispatcher.Annotations;
using Dispatcher.Context;
using Interfaces.DB.Enums;
using Interfaces.Printers.Enum;
using log4net;

using Dispatcher.Controls.Commands;

namespace Dispatcher.Commands
{
	public class PrintCheckCommand
	{
		private static readonly ILog Logger = LogManager.GetLogger("PrintCheckCommand");
		private readonly int _maxPrintedCheckAmount;
		private int _printedCheckCounter;
		private bool _isCheckPrinted;

		public PrintCheckCommand()
		{
			PrintPaymentCheck = new RelayCommand(o => PrintPaymentChecks(), o => !IsCheckPrinted && ModuleContext.PaymentsReceiver.PrinterState == PrinterState.PrinterStateOnline);
			if (!int.TryParse(DBContext.KioskData.GetKioskProperty(KioskPropertyKeys.MaxPrintedCheckAmount),
											  out _maxPrintedCheckAmount))
			{
				// A missing or unparseable value falls back to one allowed print.
				_maxPrintedCheckAmount = 1;
			}
		}
		/// <summary>
		/// Команда для отправки чека на печать
		/// </summary>
		public RelayCommand PrintPaymentCheck { get; }

		/// <summary>
		/// Флаг, отвечающий за то, был ли напечатан последний чек
		/// </summary>
		private bool IsCheckPrinted
		{
			get
			{
				return _isCheckPrinted;
			}
			set
			{
				if (value.Equals(_isCheckPrinted))
				{
					return;
				}

				_isCheckPrinted = value;
				NotifyPropertyChanged("IsCheckPrinted");
			}
		}

		private void PrintPaymentChecks()
		{
			try
			{
				ModuleContext.PaymentsReceiver.PrintChecks();
				// The print is counted only after PrintChecks returns. A print that throws leaves
				// the counter unchanged, so the customer can try again.
				IncreasePrintedCheckCounter();
			}
			catch (Exception exc)
			{
				// Only the message is logged, not the exception or its stack trace.
				Logger.Error(exc.Message);
			}
		}

		private void IncreasePrintedCheckCounter()
		{
			// The pre-increment compares the new count. With a limit of 2, the first print gives 1
			// and the command stays enabled; the second gives 2 and disables it. A limit of 0 or
			// below still allows exactly one print, since 1 >= 0.
			if (++_printedCheckCounter >= _maxPrintedCheckAmount)
			{
				IsCheckPrinted = true;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocatorAttribute]
		protected internal virtual void NotifyPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
