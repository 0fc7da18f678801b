/*
 * Sends a payment notice through the payments module and leaves the outcome in a static Result
 * that is cleared when read. The command parameter must be a PaymentNotification with a positive
 * payment id and a non-empty recipient. Otherwise Result becomes false and the problem is logged
 * instead of sent.
 */
using Dispatcher.Context;
using log4net;
using Garvifen.Common.BusinessObjects;

using Dispatcher.Controls.Commands;

namespace Dispatcher.Commands
{
	public static class PaymentCommands
	{
		private static readonly ILog Logger = LogManager.GetLogger("PaymentCommands");
		private static bool? _result;

		public static bool? Result
		{
			get
			{
				// Result can be read only once: the first read after a send returns true or false,
				// and a second read returns null until the next send.
				var ret = _result;
				_result = null;
				return ret;
			}
			private set
			{
				_result = value;
			}
		}
		
		public static RelayCommand SendPaymentNotifictaion = new RelayCommand(paymentNotification =>
		{
			PaymentNotification notification;
			try
			{
				notification = (PaymentNotification)paymentNotification;

				if (notification == null)
				{
					throw new System.InvalidCastException("PaymentNotification: <null>;");
				}

				if (notification.PayId < 1 || string.IsNullOrEmpty(notification.Recipient))
				{
					// Bad field values reuse InvalidCastException so they share the catch below
					// with a wrong parameter type. For example, PayId 0 logs "PaymentID: <0>" and
					// sets Result to false.
					throw new System.InvalidCastException(string.Format("PaymentID: <{0}>; Recipient: <{1}>; NotifyBy: <{2}>;", notification.PayId, notification.Recipient, notification.NotifyBy));
				}
			}
			catch (System.InvalidCastException exception)
			{
				Result = false;
				Logger.Error("Не удалось сформировать уведомление о платеже.", exception);
				return;
			}

			// Result holds whatever the payments module returns for this notification.
			Result = ModuleContext.PaymentsReceiver.SendPaymentNotification(notification);
		});
	}
}
