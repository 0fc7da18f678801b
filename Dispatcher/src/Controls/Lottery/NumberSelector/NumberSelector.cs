/*
 * Lottery number list: the numbers of ItemsSource, several of which can be chosen at once
 * (SelectedItems).
 */
using System.Windows.Controls;

namespace Dispatcher.Controls.Lottery.NumberSelector
{
	public class NumberSelector : ListBox
	{
		public NumberSelector()
		{
			SelectionMode = SelectionMode.Multiple;
		}
	}
}
