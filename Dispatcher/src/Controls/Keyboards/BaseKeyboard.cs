/*
 * Base of the on-screen keyboards. A keyboard types into AttachedControl: on a page it is bound to
 * the page's input, in the main window ShowKeyboard attaches it to the input pressed and shows
 * it, and HideControl (or the keyboard's OK key, HideClick) hides it and lets the input go.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Interfaces.UI.Interfaces;

namespace Dispatcher.Controls.Keyboards
{
	public class BaseKeyboard : UserControl, IAnimatableKeyboard
	{
		public static readonly DependencyProperty AttachedControlProperty =
			DependencyProperty.Register("AttachedControl", typeof(IBaseInput), typeof(BaseKeyboard));

		public IBaseInput AttachedControl
		{
			get { return (IBaseInput)GetValue(AttachedControlProperty); }
			set { SetValue(AttachedControlProperty, value); }
		}

		public virtual void ShowKeyboard(IBaseInput attachedControl, Dictionary<string, object> parameters = null)
		{
			AttachedControl = attachedControl;
			Visibility = Visibility.Visible;
		}

		public void HideControl()
		{
			Visibility = Visibility.Collapsed;
			AttachedControl = null;
		}

		protected void HideClick(object sender, RoutedEventArgs e)
		{
			HideControl();
		}
	}
}
