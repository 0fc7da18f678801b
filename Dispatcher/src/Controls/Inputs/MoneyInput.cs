/*
 * Amount input: digits with at most two decimals after a point or comma. Value is the amount the
 * text reads as, 0 when it is empty, so a page or keyboard binds its sum to Value.
 */
using System.Globalization;
using System.Windows;
using Dispatcher.Controls.Base;

namespace Dispatcher.Controls.Inputs
{
	public class MoneyInput : BaseLabel
	{
		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register("Value", typeof(decimal), typeof(MoneyInput), new PropertyMetadata(0m));

		public MoneyInput()
		{
			ProcessMask = @"^\d{0,7}([.,]\d{0,2})?$";
		}

		public decimal Value
		{
			get { return (decimal)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		protected override void OnTextChanged()
		{
			decimal value;
			Value = decimal.TryParse((Text ?? string.Empty).Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value)
				? value
				: 0m;
		}
	}
}
