/*
 * Stand-in for HtmlRenderer.WPF, an HTML renderer, with the one call the kiosk makes:
 * RenderToImage. It does not lay out HTML. It draws the document's text, one line per line break,
 * paragraph, row or list item, with the markup removed and entities decoded, in black on white.
 * A width or height of 0 means "as much as the text needs".
 */
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TheArtOfDev.HtmlRenderer.WPF
{
	public static class HtmlRender
	{
		public static BitmapFrame RenderToImage(string html, int maxWidth = 0, int maxHeight = 0)
		{
			var text = Regex.Replace(html ?? string.Empty, @"<(head|style|script)\b.*?</\1>", string.Empty, RegexOptions.Singleline | RegexOptions.IgnoreCase);
			text = Regex.Replace(text, @"\s+", " ");
			text = Regex.Replace(text, @"<(br|/p|/div|/tr|/li|/h\d)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
			text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", string.Empty)).Replace("\n ", "\n").Trim();

			var formatted = new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
				new Typeface("Courier New"), 12, Brushes.Black);
			if (maxWidth > 0)
				formatted.MaxTextWidth = maxWidth;
			var width = maxWidth > 0 ? maxWidth : (int)formatted.WidthIncludingTrailingWhitespace + 1;
			var height = maxHeight > 0 ? maxHeight : (int)formatted.Height + 1;

			var visual = new DrawingVisual();
			using (var context = visual.RenderOpen())
			{
				context.DrawRectangle(Brushes.White, null, new Rect(0, 0, width, height));
				context.DrawText(formatted, new Point(0, 0));
			}
			var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
			bitmap.Render(visual);
			return BitmapFrame.Create(bitmap);
		}
	}
}
