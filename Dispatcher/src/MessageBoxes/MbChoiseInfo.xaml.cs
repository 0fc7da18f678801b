/*
 * Information about a service shown once before its pages, with a choice: continue closes the
 * box, cancel closes it and runs CancelAction (UIDispatcher leaves the service with it).
 */
using System;
using System.Windows;
using Dispatcher.Context;
using Dispatcher.Helpers;

namespace Dispatcher.MessageBoxes
{
	public partial class MbChoiseInfo
	{
		public MbChoiseInfo()
		{
			InitializeComponent();
		}

		public Action CancelAction { get; set; }

		/// <summary>
		/// UID текста сообщения
		/// </summary>
		public int MessageUid
		{
			set { Message.FormattedText = ModuleContext.LanguageContext.Translate(value); }
		}

		private void ContinueClick(object sender, RoutedEventArgs e)
		{
			UIDispatcher.CloseDialogWindow();
		}

		private void CancelClick(object sender, RoutedEventArgs e)
		{
			UIDispatcher.CloseDialogWindow();
			if (CancelAction != null)
				CancelAction();
		}
	}
}
