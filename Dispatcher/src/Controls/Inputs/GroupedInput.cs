/*
 * Input shown in groups of digits, as a card number "1234 5678 9012 3456". InputText is the
 * entered digits, the same as Text.
 */
using System.Text;
using Dispatcher.Controls.Base;

namespace Dispatcher.Controls.Inputs
{
	public class GroupedInput : BaseLabel
	{
		public GroupedInput()
		{
			ProcessMask = @"^\d*$";
		}

		public string InputText
		{
			get { return Text; }
			set { Text = value; }
		}

		protected virtual int GroupLength
		{
			get { return 4; }
		}

		protected override string FormatText(string text)
		{
			var result = new StringBuilder();
			for (var i = 0; i < (text ?? string.Empty).Length; i++)
			{
				if (i > 0 && i % GroupLength == 0)
					result.Append(' ');
				result.Append(text[i]);
			}
			return result.ToString();
		}
	}
}
