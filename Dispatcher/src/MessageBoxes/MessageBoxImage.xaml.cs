/*
 * Message box that shows a picture from a local file with an OK button.
 */
namespace Dispatcher.MessageBoxes
{
	public partial class MessageBoxImageClass
	{
		public MessageBoxImageClass()
		{
			InitializeComponent();
		}
	}
}
