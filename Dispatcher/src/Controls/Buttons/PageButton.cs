/*
 * The kiosk's navigation button (Back, Next, Main menu, ...).
 */
using System.Windows.Controls;

namespace Dispatcher.Controls.Buttons
{
	public class PageButton : Button
	{
	}
}
