/*
 * Takes the batch code typed into CodeBox and fetches that batch from the payments service. If the
 * batch has items, it stores the code text and the batch in Variables and opens PaymentsList,
 * which reads "payment_batch". The get command is enabled only when CodeBox reports the code as
 * complete.
 */
using System.Windows.Controls;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Panels;
using Dispatcher.Helpers;
using System;
using Garvifen.Common.BusinessObjects;
using Utilities.ExtensionHelpers;
using Dispatcher.Controls.Commands;

namespace Dispatcher.Xaml.PaymentBatch
{
	public partial class Enter : PageWithAgreement
	{
		public RelayCommand GetBatchCommand
		{
			get { return _getBatchCommand ?? (_getBatchCommand = new RelayCommand(GetBatchExecute, CanExecuteGetBatchCommand)); }
		}

		public Enter()
		{
			InitializeComponent();
		}

		private bool CanExecuteGetBatchCommand(object o)
		{
			return CodeBox.IsComplete;
		}

		private void GetBatchExecute(object o)
		{
			LoadBatch(CodeBox.Text);
		}

		private void LoadBatch(string codeText)
		{
			try {
				// Text that is not numeric, or that is out of Int32 range, throws here and reaches
				// the general handler.
				var code = Convert.ToInt32(codeText);
				Variables["code_text"] = codeText;
				UIDispatcher.ShowValidationWindow();
				using (var context = ModuleContext.ConnectionManager.PaymentsService) {
					var payments = context.GetPaymentBatch(code);
					// An empty batch is thrown as ArgumentNullException so that the dedicated
					// handler shows its message.
					if (payments.IsEmpty())
						throw new ArgumentNullException();

					Variables["payment_batch"] = payments;
					LoadListPage();
				}
			} catch (ArgumentNullException) {
				UIDispatcher.ShowTextMessageBox(1665);
			} catch (Exception ex) {
				// Any other failure, including from the service call, is logged and followed by
				// the validation-failed message.
				Logger.Error(ex.Message, ex);
				UIDispatcher.ShowValidationFailedMessage();
			}
		}

		private void LoadListPage()
		{
			UIDispatcher.LoadPage("PaymentBatch/PaymentsList", false, false);
		}

		private RelayCommand _getBatchCommand;
	}
}
