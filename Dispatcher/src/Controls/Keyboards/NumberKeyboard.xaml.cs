/*
 * Digit keypad: digits are added to the attached input, C clears all and the arrow clears the last
 * digit. Shown in the main window, it has an OK key that hides it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Interfaces.UI.Interfaces;

namespace Dispatcher.Controls.Keyboards
{
	public partial class NumberKeyboard
	{
		public NumberKeyboard()
		{
			InitializeComponent();
		}

		public override void ShowKeyboard(IBaseInput attachedControl, Dictionary<string, object> parameters = null)
		{
			HideButton.Visibility = Visibility.Visible;
			base.ShowKeyboard(attachedControl, parameters);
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
	}
}
