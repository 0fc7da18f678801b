/*
 * Extension methods on UI elements: SimulateMouseClick replays a left-button press and release on
 * an element, as a touch would, so the element reacts as if tapped (an input opens its keyboard).
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dispatcher.Extensions
{
	public static class UIElementExtensions
	{
		public static void SimulateMouseClick(this UIElement element)
		{
			foreach (var routedEvent in new[] { UIElement.PreviewMouseDownEvent, UIElement.MouseDownEvent, UIElement.PreviewMouseUpEvent, UIElement.MouseUpEvent })
			{
				element.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, Environment.TickCount, MouseButton.Left) { RoutedEvent = routedEvent });
			}
		}
	}
}
