/*
 * Puts a text with inline markup into a text block: "<Bold>5</Bold> UAH<LineBreak/>..." becomes
 * bold and plain runs and a line break. A text that is not such markup is shown as it is.
 */
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;

namespace Dispatcher.Controls.Helpers
{
	public static class TextBlockExtensions
	{
		private const string SpanStart = "<Span xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">";

		public static void SetFormattedText(this TextBlock textBlock, string text)
		{
			textBlock.Inlines.Clear();
			if (string.IsNullOrEmpty(text))
				return;
			try
			{
				textBlock.Inlines.Add((Span)XamlReader.Parse(SpanStart + text + "</Span>"));
			}
			catch (XamlParseException)
			{
				textBlock.Inlines.Add(new Run(text));
			}
		}
	}
}
