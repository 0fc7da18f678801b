/*
 * Yes/no message box loaded by name ("MessageBoxChoise"): yes completes the dialog with Accept, no
 * with Decline, and the page under it acts on the answer.
 */
using System.Windows;
using Interfaces.Event.Dialog;

namespace Dispatcher.MessageBoxes
{
	public partial class MessageBoxChoise
	{
		public MessageBoxChoise()
		{
			InitializeComponent();
		}

		private void AcceptClick(object sender, RoutedEventArgs e)
		{
			RaiseDialogCompletedEvent(DialogResult.Accept);
		}

		private void RejectClick(object sender, RoutedEventArgs e)
		{
			RaiseDialogCompletedEvent(DialogResult.Decline);
		}
	}
}
