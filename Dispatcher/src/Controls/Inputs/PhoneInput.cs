/*
 * Phone number input: ten digits, such as 0501234567, typed on a keyboard. Mask and Codes carry
 * the service's display mask and operator codes; ActiveCode is the code the typed number starts with.
 */
using System.Linq;
using System.Windows;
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

		public static readonly DependencyProperty CodesProperty =
			DependencyProperty.Register("Codes", typeof(string), typeof(PhoneInput));

		public static readonly DependencyProperty ActiveCodeProperty =
			DependencyProperty.Register("ActiveCode", typeof(string), typeof(PhoneInput));

		public string Mask { get; set; }

		/// <summary>
		/// Operator codes separated by '|', such as "050|066".
		/// </summary>
		public string Codes
		{
			get { return (string)GetValue(CodesProperty); }
			set { SetValue(CodesProperty, value); }
		}

		/// <summary>
		/// The code of Codes the number starts with, null while none matches.
		/// </summary>
		public string ActiveCode
		{
			get { return (string)GetValue(ActiveCodeProperty); }
			set { SetValue(ActiveCodeProperty, value); }
		}

		protected override void OnTextChanged()
		{
			var text = Text ?? string.Empty;
			SetCurrentValue(ActiveCodeProperty, (Codes ?? string.Empty).Split('|').FirstOrDefault(code => code.Length > 0 && text.StartsWith(code)));
		}
	}
}
