/*
 * Two shared commands for XAML buttons: one turns its parameter into a simulated mouse click, and
 * the other opens an info page in a message box.
 */
using System.Windows;
using System.Windows.Input;
using Dispatcher.Controls.Commands;
using Dispatcher.Extensions;
using Dispatcher.Helpers;

using Dispatcher.Xaml;

namespace Dispatcher.Commands
{
	public class ButtonCommands
	{
		/// <summary>
		/// Команда тригерящая клавиатуру
		/// </summary>
		public static readonly ICommand RaiseKeyboard =
			new RelayCommand(
				o =>
					{
						// Any parameter that is not a UIElement, including null, is ignored
						// without error.
						var element = o as UIElement;
						if (element != null)
						{
							element.SimulateMouseClick();
						}
					});

		/// <summary>
		/// Команда тригерящая страницу с мини-анкетой
		/// </summary>
		public static readonly ICommand ShowInfoDialog =
			new RelayCommand(o =>
					                 {
						                 // A new InfoPage is built on every execution, so nothing
						                 // carries over from one opening to the next.
						                 UIDispatcher.ShowMessageBox(new InfoPage(), 60);
					                 });
	}
}
