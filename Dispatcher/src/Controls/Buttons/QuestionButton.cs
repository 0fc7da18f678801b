/*
 * The "?" button of a list item, which asks for the item's details.
 */
using System.Windows.Controls;

namespace Dispatcher.Controls.Buttons
{
	public class QuestionButton : Button
	{
	}
}
