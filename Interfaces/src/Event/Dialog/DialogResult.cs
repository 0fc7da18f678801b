/*
 * Three dialog outcomes and the handler signature that takes DialogEventArgs.
 */
namespace Interfaces.Event.Dialog
{
    public enum DialogResult { OK, Accept, Decline }
	public delegate void DialogResultEventHandler(object sender, DialogEventArgs args);
}
