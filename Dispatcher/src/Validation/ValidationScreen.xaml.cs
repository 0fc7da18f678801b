/*
 * Shown while the requisites of a service are validated; the validation's result closes it.
 */
namespace Dispatcher.Validation
{
	public partial class ValidationScreen
	{
		public ValidationScreen()
		{
			InitializeComponent();
		}
	}
}
