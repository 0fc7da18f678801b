/*
 * Note box: a translated text (UIDispatcher.ShowNote) with an OK button.
 */
namespace Dispatcher.MessageBoxes
{
	public partial class MessageBoxNote
	{
		public MessageBoxNote()
		{
			InitializeComponent();
		}
	}
}
