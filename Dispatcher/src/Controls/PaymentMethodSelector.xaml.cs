/*
 * Code-behind for a XAML user control; the constructor only loads its markup.
 */
using System.Windows.Controls;

namespace Dispatcher.Controls
{
	public partial class PaymentMethodSelector : UserControl
	{
		public PaymentMethodSelector()
		{
			InitializeComponent();
		}
	}
}
