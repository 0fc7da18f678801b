/*
 * Shown for a tile whose service or group is switched off.
 */
namespace Dispatcher.MessageBoxes
{
	public partial class ServiceDisabledPopup
	{
		public ServiceDisabledPopup()
		{
			InitializeComponent();
		}
	}
}
