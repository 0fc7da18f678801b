/*
 * Button beside an amount that raises the bubbling Cleared event, so the page can forget the
 * amount that was entered.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dispatcher.Controls.Primitive
{
	public class ClearAllButton : Button
	{
		public static readonly RoutedEvent ClearedEvent =
			EventManager.RegisterRoutedEvent("Cleared", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ClearAllButton));

		protected override void OnClick()
		{
			base.OnClick();
			RaiseEvent(new RoutedEventArgs(ClearedEvent, this));
		}
	}
}
