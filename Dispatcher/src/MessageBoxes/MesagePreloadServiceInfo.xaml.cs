/*
 * Pop-up that shows a formatted message with a close button, and closing it reports an affirmative
 * dialog result. When its timer runs out, it loads the default page if ReturnToDefaultPage is set;
 * otherwise it falls back to the base timeout handling. BlurBackground comes from the constructor
 * and can be changed later through its property.
 */
using Dispatcher.Context;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Containers;
using Dispatcher.Controls.Helpers;
using Dispatcher.Controls.Inputs;
using Dispatcher.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dispatcher.MessageBoxes
{
    public partial class MessagePreloadServiceInfo
    {
        public bool _returnToDefaultPage;
        public bool _blurBackground;

        public MessagePreloadServiceInfo( string text, bool blurBackground = true )
        {
            _blurBackground = blurBackground;

            InitializeComponent();
            // The text is set after InitializeComponent, because the Message element exists only
            // once the markup has loaded.
            Message.SetFormattedText( text );
            PreviewMouseDown += OnMouseLeave;
        }

        private void OnMouseLeave(object sender, MouseEventArgs mouseEventArgs)
        {
        }


        public bool ReturnToDefaultPage
        {
            get
            {
                return _returnToDefaultPage;
            }
            set
            {
                _returnToDefaultPage = value;
            }
        }

        public bool BlurBackground
        {
            get
            {
                return _blurBackground;
            }
            set
            {
                _blurBackground = value;
            }
        }

        public string DisplayText { get; set; }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            RaiseDialogCompletedEvent(Interfaces.Event.Dialog.DialogResult.OK);
        }

        public override void TimerTimeout()
        {
            // The constructor never sets ReturnToDefaultPage, so it is false unless assigned
            // afterwards, and by default the base timeout behaviour applies.
            if (ReturnToDefaultPage)
            {
                UIDispatcher.LoadDefaultPage();
            }
            else
            {
                base.TimerTimeout();
            }
        }

    }
}
