/*
 * Code-behind for the card number page. It closes the kiosk lock, takes its view model from
 * VariableCachedData and copies the model's Text into the grouped input before binding the model
 * as the data context. A rejected dialog returns to the default page with the service.
 */
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Helpers;
using System;
using System.Windows;

namespace Dispatcher.Xaml.CreditCard
{
    public partial class CardNumberEnter
    {
        public CardNumberEnter()
        {
            InitializeComponent();
        }

        protected override void OnInitialized( EventArgs e )
        {
            base.OnInitialized( e );
            RequisitesValidator.CloseKioskLock();
            var cardNumberEnterViewModel = VariableCachedData.ModelFor<CardNumberEnterVM>();
            GroupedInput.InputText = cardNumberEnterViewModel.Text;
            DataContext = cardNumberEnterViewModel;
        }

        protected override void DialogReject( object sender )
        {
            UIDispatcher.LoadDefaultPageWithService();
        }
    }
}
