/*
 * WPF routed event data carrying a DialogResult that handlers can still change.
 */
using System.Windows;

namespace Interfaces.Event.Dialog
{
    public class DialogEventArgs : RoutedEventArgs
    {
        public DialogEventArgs(DialogResult result)
        {
            Result = result;
        }

        public DialogResult Result { get; set; }
    }
}
