/*
 * How the inputs open a keyboard when the main window asks them to: a phone input gets the phone
 * keyboard, every other input the keyboard its service names for it (UIDispatcher.ShowKeyboard).
 */
using Dispatcher.Helpers;
using Interfaces.UI.Interfaces;

namespace Dispatcher.Controls.Base
{
	public partial class BaseLabel
	{
		partial void OnShowKeyboard()
		{
			var phoneInput = this as IPhoneInput;
			if (phoneInput != null)
				UIDispatcher.ShowPhoneNumberKeyboard(phoneInput);
			else
				UIDispatcher.ShowKeyboard(this);
		}
	}
}

namespace Dispatcher.Controls.Inputs
{
	public partial class ExtTextBox
	{
		partial void OnShowKeyboard()
		{
			UIDispatcher.ShowKeyboard(this);
		}
	}
}
