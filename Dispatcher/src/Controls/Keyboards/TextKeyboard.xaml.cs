/*
 * Letter keyboard (uk, ru, en) over the attached input. Shown in the main window, it has an OK key
 * that hides it, and a "Substitution" parameter is offered on a key of its own that puts that text
 * into the input.
 */
using System.Collections.Generic;
using System.Windows;
using Interfaces.UI.Interfaces;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Controls.Keyboards
{
	public partial class TextKeyboard
	{
		public TextKeyboard()
		{
			InitializeComponent();
		}

		public override void ShowKeyboard(IBaseInput attachedControl, Dictionary<string, object> parameters = null)
		{
			var substitution = parameters.SafeValue("Substitution") as string;
			SubstitutionButton.Content = substitution;
			SubstitutionButton.Visibility = string.IsNullOrEmpty(substitution) ? Visibility.Collapsed : Visibility.Visible;
			HideButton.Visibility = Visibility.Visible;
			base.ShowKeyboard(attachedControl, parameters);
		}

		private void SubstitutionClick(object sender, RoutedEventArgs e)
		{
			if (AttachedControl != null)
				AttachedControl.Text = (string)SubstitutionButton.Content;
		}
	}
}
