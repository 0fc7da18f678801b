/*
 * Button that clears its Target input and then raises the bubbling Cleared event, so the page can
 * forget the amount that was entered.
 */
using System.Windows;
using System.Windows.Controls;
using Interfaces.UI.Interfaces;

namespace Dispatcher.Controls.Primitive
{
	public class ClearAllButton : Button
	{
		public static readonly RoutedEvent ClearedEvent =
			EventManager.RegisterRoutedEvent("Cleared", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ClearAllButton));

		public static readonly DependencyProperty TargetProperty =
			DependencyProperty.Register("Target", typeof(IBaseInput), typeof(ClearAllButton));

		public IBaseInput Target
		{
			get { return (IBaseInput)GetValue(TargetProperty); }
			set { SetValue(TargetProperty, value); }
		}

		protected override void OnClick()
		{
			base.OnClick();
			if (Target != null)
				Target.ClearAll();
			RaiseEvent(new RoutedEventArgs(ClearedEvent, this));
		}
	}
}
