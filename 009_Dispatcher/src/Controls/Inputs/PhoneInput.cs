/*
 * Phone number input: ten digits, such as 0501234567, typed on a keyboard. Mask and Codes carry
 * the service's display mask and operator codes.
 */
using Dispatcher.Controls.Base;
using Interfaces.UI.Interfaces;

namespace Dispatcher.Controls.Inputs
{
	public class PhoneInput : BaseLabel, IPhoneInput
	{
		public PhoneInput()
		{
			ProcessMask = @"^\d{0,10}$";
			CompleteMask = @"^\d{10}$";
		}

		public string Mask { get; set; }

		public string Codes { get; set; }
	}
}
