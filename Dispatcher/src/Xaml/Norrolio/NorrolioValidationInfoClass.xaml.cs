/*
 * Page with no behaviour beyond loading its markup, shown after a trip is booked.
 */
using Dispatcher.Controls;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Validation;
using Dispatcher.Helpers;

namespace Dispatcher.Xaml.Norrolio
{
	public partial class NorrolioValidationInfoClass : Page
	{
		public NorrolioValidationInfoClass()
		{
			InitializeComponent();
		}
	}
}
