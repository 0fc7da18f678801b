/*
 * Searches below an element of the visual tree: FindChild returns the first descendant of a type,
 * FindByName the first element with a name, as the type asked for. Both search depth first and
 * return null when nothing matches.
 */
using System.Windows;
using MediaTreeHelper = System.Windows.Media.VisualTreeHelper;

namespace Dispatcher.Controls.Helpers
{
	public static class VisualTreeHelper
	{
		public static T FindChild<T>(DependencyObject parent) where T : DependencyObject
		{
			return Find(parent, child => child is T) as T;
		}

		public static T FindByName<T>(string name, DependencyObject parent) where T : class
		{
			return Find(parent, child => child is FrameworkElement && ((FrameworkElement)child).Name == name) as T;
		}

		private static DependencyObject Find(DependencyObject parent, System.Func<DependencyObject, bool> match)
		{
			for (var i = 0; i < MediaTreeHelper.GetChildrenCount(parent); i++)
			{
				var child = MediaTreeHelper.GetChild(parent, i);
				var found = match(child) ? child : Find(child, match);
				if (found != null)
					return found;
			}
			return null;
		}
	}
}
