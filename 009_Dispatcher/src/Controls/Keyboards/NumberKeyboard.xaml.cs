/*
 * Digit keypad that types into AttachedControl: digits are added, C clears all and the arrow
 * clears the last one. On a page it is bound to the page's input; in the main window it is shown
 * by ShowKeyboard for the input pressed, with an OK key that hides it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Interfaces.UI.Interfaces;

namespace Dispatcher.Controls.Keyboards
{
	public partial class NumberKeyboard : UserControl, IAnimatableKeyboard
	{
		public static readonly DependencyProperty AttachedControlProperty =
			DependencyProperty.Register("AttachedControl", typeof(IBaseInput), typeof(NumberKeyboard));

		public NumberKeyboard()
		{
			InitializeComponent();
		}

		public IBaseInput AttachedControl
		{
			get { return (IBaseInput)GetValue(AttachedControlProperty); }
			set { SetValue(AttachedControlProperty, value); }
		}

		public void ShowKeyboard(IBaseInput attachedControl, Dictionary<string, object> parameters = null)
		{
			AttachedControl = attachedControl;
			HideButton.Visibility = Visibility.Visible;
			Visibility = Visibility.Visible;
		}

		public void HideControl()
		{
			Visibility = Visibility.Collapsed;
			AttachedControl = null;
		}

		private void DigitClick(object sender, RoutedEventArgs e)
		{
			var key = e.OriginalSource as Button;
			if (key != null && AttachedControl != null)
				AttachedControl.Add((string)key.Content);
			e.Handled = true;
		}

		private void ClearLastClick(object sender, RoutedEventArgs e)
		{
			if (AttachedControl != null)
				AttachedControl.ClearLast();
		}

		private void ClearAllClick(object sender, RoutedEventArgs e)
		{
			if (AttachedControl != null)
				AttachedControl.ClearAll();
		}

		private void HideClick(object sender, RoutedEventArgs e)
		{
			HideControl();
		}
	}
}
