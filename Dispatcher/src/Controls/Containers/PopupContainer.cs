/*
 * Base of the keyboards that pop up over the page; they show and hide themselves through
 * Visibility.
 */
using Dispatcher.Controls.Base;

namespace Dispatcher.Controls.Containers
{
	public class PopupContainer : BaseContentControl
	{
	}
}
