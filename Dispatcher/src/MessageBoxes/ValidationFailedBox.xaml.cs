/*
 * Shown when a validation failed and the server gave no message of its own.
 */
namespace Dispatcher.MessageBoxes
{
	public partial class ValidationFailedBox
	{
		public ValidationFailedBox()
		{
			InitializeComponent();
		}
	}
}
