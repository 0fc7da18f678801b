/*
 * Lets the customer choose which service of the basket takes the change (the delivery service).
 */
using Dispatcher.Context;

namespace Dispatcher.MessageBoxes
{
	public partial class ChangeServiceSelection
	{
		public ChangeServiceSelection()
		{
			InitializeComponent();
			Services.ItemsSource = ModuleContext.ClientServiceManager.ClientServices;
		}
	}
}
