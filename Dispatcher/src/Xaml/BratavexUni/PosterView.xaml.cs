/*
 * Popup that shows a show's poster and details and reports whether the customer accepted or
 * rejected it.
 */
using System.Windows;
using System.Text;
using Dispatcher.Context;
using Dispatcher.Commands;
using Dispatcher.Controls.Containers;
using Interfaces.Event.Dialog;
using Garvifen.Common.BusinessObjects.Entertainments;
using Serializer = Garvifen.Common.BusinessObjects.Archiver.Serializer<Garvifen.Common.BusinessObjects.Entertainments.ShowInfo>;

namespace Dispatcher.Xaml.BratavexUni
{
    /// <summary>
    /// Interaction logic for PosterView.xaml
    /// </summary>
    public partial class PosterView : PopupBox
    {
        public PosterView()
        {
            // The show is read from the entertainment_show variable as text, encoded as UTF-8
            // bytes and deserialized. DataContext is set before InitializeComponent so that the
            // XAML bindings find it from the start.
            var showInfo = new Serializer().ExtractObject(Encoding.UTF8.GetBytes(ModuleContext.ClientServiceContext.AllVariables["entertainment_show"].ToString()));
            DataContext = showInfo;
            InitializeComponent();
        }

        private void RejectButtonClick(object sender, RoutedEventArgs e)
        {
            RaiseDialogCompletedEvent(DialogResult.Decline);
        }

        private void AcceptButtonClick(object sender, RoutedEventArgs e)
        {
            RaiseDialogCompletedEvent(DialogResult.Accept);
        }
    }
}
