/*
 * "Please wait" box: a text with no buttons, shown until the next dialog or CloseDialogWindow.
 */
namespace Dispatcher.Validation
{
	public partial class WaitBox
	{
		public WaitBox()
		{
			InitializeComponent();
		}
	}
}
