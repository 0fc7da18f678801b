/*
 * Pop-up for an unavailability notice. Its only action, the close button, completes the dialog
 * with an affirmative result.
 */
using Dispatcher.Controls.Containers;
using System.Windows;

namespace Dispatcher.MessageBoxes
{
    public partial class UnavaibleMessagePopup : PopupBox
    {
        public UnavaibleMessagePopup()
        {
            InitializeComponent();
        }

        private void CloseClick( object sender, RoutedEventArgs e )
        {
            RaiseDialogCompletedEvent( Interfaces.Event.Dialog.DialogResult.OK );
        }
    }
}
