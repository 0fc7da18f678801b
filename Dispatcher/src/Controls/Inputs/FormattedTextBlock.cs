/*
 * Text block whose FormattedText may carry inline markup (bold, line breaks, ...), shown through
 * SetFormattedText.
 */
using System.Windows;
using System.Windows.Controls;
using Dispatcher.Controls.Helpers;

namespace Dispatcher.Controls.Inputs
{
	public class FormattedTextBlock : TextBlock
	{
		public static readonly DependencyProperty FormattedTextProperty =
			DependencyProperty.Register("FormattedText", typeof(string), typeof(FormattedTextBlock),
				new PropertyMetadata(null, (d, e) => ((TextBlock)d).SetFormattedText((string)e.NewValue)));

		public string FormattedText
		{
			get { return (string)GetValue(FormattedTextProperty); }
			set { SetValue(FormattedTextProperty, value); }
		}
	}
}
