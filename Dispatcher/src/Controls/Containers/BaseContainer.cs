/*
 * A plain container for a part of a page.
 */
using System.Windows.Controls;

namespace Dispatcher.Controls.Containers
{
	public class BaseContainer : ContentControl
	{
	}
}
