/*
 * Tells whether the code runs inside a XAML designer rather than in the kiosk.
 */
using System.ComponentModel;
using System.Windows;

namespace Dispatcher.Controls.Helpers
{
	public static class DesignerHelper
	{
		public static bool IsDesignMode
		{
			get { return DesignerProperties.GetIsInDesignMode(new DependencyObject()); }
		}
	}
}
