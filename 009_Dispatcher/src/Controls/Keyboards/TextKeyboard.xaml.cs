/*
 * Letter keyboard (uk, ru, en) that types into AttachedControl. On a page it is bound to the
 * page's input; in the main window it is shown by ShowKeyboard for the input pressed, with an OK
 * key that hides it. A "Substitution" parameter is offered on a key of its own that puts that text
 * into the input.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Interfaces.UI.Interfaces;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Controls.Keyboards
{
	public partial class TextKeyboard : UserControl, IAnimatableKeyboard
	{
		public static readonly DependencyProperty AttachedControlProperty =
			DependencyProperty.Register("AttachedControl", typeof(IBaseInput), typeof(TextKeyboard));

		public TextKeyboard()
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
			var substitution = parameters.SafeValue("Substitution") as string;
			SubstitutionButton.Content = substitution;
			SubstitutionButton.Visibility = string.IsNullOrEmpty(substitution) ? Visibility.Collapsed : Visibility.Visible;
			HideButton.Visibility = Visibility.Visible;
			Visibility = Visibility.Visible;
		}

		public void HideControl()
		{
			Visibility = Visibility.Collapsed;
			AttachedControl = null;
		}

		private void SubstitutionClick(object sender, RoutedEventArgs e)
		{
			if (AttachedControl != null)
				AttachedControl.Text = (string)SubstitutionButton.Content;
		}

		private void HideClick(object sender, RoutedEventArgs e)
		{
			HideControl();
		}
	}
}
