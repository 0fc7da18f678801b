/*
 * Message box with a formatted text. With ReturnToDefaultPage set, its timeout also takes the
 * customer back to the default page.
 */
using Dispatcher.Helpers;

namespace Dispatcher.MessageBoxes
{
	public partial class MessageBoxText
	{
		public MessageBoxText()
		{
			InitializeComponent();
		}

		public bool ReturnToDefaultPage { get; set; }

		public override void TimerTimeout()
		{
			if (ReturnToDefaultPage)
				UIDispatcher.LoadDefaultPage();
			else
				base.TimerTimeout();
		}
	}
}
