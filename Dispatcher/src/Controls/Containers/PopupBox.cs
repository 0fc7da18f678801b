/*
 * The kiosk's message box frame. ButtonsVisibility shows or hides the box's buttons. TimerTimeout
 * is called when the box's time runs out, before it closes, and WindowClosing when it closes; both
 * do nothing here and are overridden by the boxes that care.
 */
using System.Windows;
using Interfaces.UI;

namespace Dispatcher.Controls.Containers
{
	public class PopupBox : BasePopupBox, ITimeoutNotifiable
	{
		public static readonly DependencyProperty ButtonsVisibilityProperty =
			DependencyProperty.Register("ButtonsVisibility", typeof(Visibility), typeof(PopupBox), new PropertyMetadata(Visibility.Visible));

		public Visibility ButtonsVisibility
		{
			get { return (Visibility)GetValue(ButtonsVisibilityProperty); }
			set { SetValue(ButtonsVisibilityProperty, value); }
		}

		public virtual void TimerTimeout()
		{
		}

		public virtual void WindowClosing()
		{
		}
	}
}
