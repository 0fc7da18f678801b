/*
 * Shown when the server refused the requisites: the text is the server's answer, kept in the
 * current service's "validate_message" variable.
 */
using Dispatcher.Context;
using Interfaces.ClientService;

namespace Dispatcher.MessageBoxes
{
	public partial class ValidationErrorBox
	{
		public ValidationErrorBox()
		{
			InitializeComponent();
			IClientService item = ModuleContext.ClientServiceManager.CurrentItem;
			if (item != null)
				Message.FormattedText = item["validate_message"] as string;
		}
	}
}
