/*
 * Code-behind for the email entry page. On initialization it closes the kiosk lock and, unless a
 * data context was already supplied, binds a new EmailEnterVM that carries the optional payment
 * id.
 */
using System;
using System.Windows;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Containers;
using Dispatcher.Controls.Helpers;
using Dispatcher.Helpers;
using Interfaces.DB;
using Utilities;
using Garvifen.Common.BusinessObjects;

namespace Dispatcher.Xaml.VelroTia
{
    public partial class EmailEnter : Page
    {
        private readonly long? _payId;
      
        /// <summary>
        /// This constructor leaves _payId null, so the view model falls back to the last payment in
        /// the database.
        /// </summary>
        public EmailEnter()
        {
            InitializeComponent();
        }

        public EmailEnter(long? payId = null)
        {
            _payId = payId;
            InitializeComponent();
        }

        protected override void OnInitialized( EventArgs e )
        {
            base.OnInitialized( e );
            RequisitesValidator.CloseKioskLock();
            if ( DataContext == null )
            {
                DataContext = new EmailEnterVM(_payId);
            }
        }

        private void EmailTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The view model's Next waits for a complete address.
            var viewModel = DataContext as EmailEnterVM;
            if (viewModel != null)
                viewModel.IsComplete = EmailTextBox.IsComplete;
        }
    }
}
