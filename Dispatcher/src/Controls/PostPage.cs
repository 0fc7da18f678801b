/*
 * A Page subclass whose static constructor makes WPF look up a theme style keyed to PostPage
 * instead of Page.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dispatcher.Controls
{
	public class PostPage : Page
	{
		static PostPage()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(PostPage), new FrameworkPropertyMetadata(typeof(PostPage)));
		}

		public PostPage()
			: base()
		{
		}
	}
}
