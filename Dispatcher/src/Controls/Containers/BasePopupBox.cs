/*
 * Base of the pop-ups that end with a dialog result. RaiseDialogCompletedEvent sends the result up
 * as the bubbling DialogCompleted event; the main window closes the pop-up and hands the result to
 * the page.
 */
using Dispatcher.Controls.Base;
using Interfaces.Event.Dialog;
using System.Windows;

namespace Dispatcher.Controls.Containers
{
	public class BasePopupBox : BaseContentControl
	{
		public static readonly RoutedEvent DialogCompletedEvent =
			EventManager.RegisterRoutedEvent("DialogCompleted", RoutingStrategy.Bubble, typeof(DialogResultEventHandler), typeof(BasePopupBox));

		public void RaiseDialogCompletedEvent(DialogResult result)
		{
			RaiseEvent(new DialogEventArgs(result) { RoutedEvent = DialogCompletedEvent, Source = this });
		}
	}
}
