/*
 * Code-behind for a survey page showing answers as a button grid; it only loads markup.
 */
using Dispatcher.Controls;
using Interfaces.UI;

namespace Dispatcher.Xaml.Survey
{
	/// <summary>
	/// Interaction logic for MultiButtonsLayout.xaml
	/// </summary>
	public partial class MultiButtonsLayout
    {
		public MultiButtonsLayout()
		{
			InitializeComponent();
		}
	}
}
