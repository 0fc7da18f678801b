/*
 * Phone number entry page whose back and next actions are dependency properties, so markup or
 * styles can bind them or replace them.
 */
using System.Windows;
using System.Windows.Input;
using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Keyboards;
using Dispatcher.Helpers;

namespace Dispatcher.Xaml.Generic
{
    /// <summary>
    /// Логика взаимодействия для PhoneEnterPage.xaml
    /// </summary>
    public partial class PhoneEnterPage : Page
    {

        /// <summary>
        /// The default is WindowCommands.LoadPreviousPage, so Back returns to the previous page
        /// unless another command is set. Changes go through
        /// BaseContentControl.PropertyChangedCallback.
        /// </summary>
        public static readonly DependencyProperty BackCommandProperty = DependencyProperty.Register(
                "BackCommand",
                typeof(ICommand),
                typeof(PhoneEnterPage),
                new PropertyMetadata(WindowCommands.LoadPreviousPage, BaseContentControl.PropertyChangedCallback));

        /// <summary>
        /// This is only a CLR wrapper: bindings write the dependency property directly, not through
        /// this setter.
        /// </summary>
        public ICommand BackCommand
        {
            get { return (ICommand)GetValue(BackCommandProperty); }
            set { SetValue(BackCommandProperty, value); }
        }

        /// <summary>
        /// The default is WindowCommands.Validate unless another command is assigned, and changes
        /// pass through the same callback as BackCommand.
        /// </summary>
        public static readonly DependencyProperty NextCommandProperty = DependencyProperty.Register(
                "NextCommand",
                typeof (ICommand)
                , typeof (PhoneEnterPage),
                new PropertyMetadata(WindowCommands.Validate, BaseContentControl.PropertyChangedCallback));

        public ICommand NextCommand
        {
            get { return (ICommand) GetValue(NextCommandProperty); }
            set { SetValue(NextCommandProperty, value); }
        }

        public PhoneEnterPage()
        {
            InitializeComponent();
        }
    }
}
