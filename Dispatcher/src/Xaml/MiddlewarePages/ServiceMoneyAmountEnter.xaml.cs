/*
 * Page where the customer types a payment amount for the current service. On initialization, and
 * again after the sum is cleared, it picks the commission processor according to whether an amount
 * is already present. With an amount it uses the VAT processor and a fixed price; without one it
 * uses the standard processor and a free price. Next is enabled only while the amount lies between
 * the service's PayMin and PayMax. Next, dialog accept and dialog OK all lead to the summary or
 * payment receive page.
 */
using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls.Helpers;
using Dispatcher.Controls.Primitive;
using Dispatcher.Helpers;
using Interfaces.Event.Dialog;
using Garvifen.Common.BusinessObjects;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dispatcher.Xaml.MiddlewarePages
{
    public partial class ServiceMoneyAmountEnter
    {
        private ICommand _nextCommand;

        public ServiceMoneyAmountEnter()
        {
            InitializeComponent();
        }

        protected override void OnInitialized( EventArgs e )
        {
            // The kiosk lock is closed, the processor chosen and the clear handler registered
            // before base initialization runs.
            RequisitesValidator.CloseKioskLock();
            EnsureCorrectCommissionProcessor();
            AddHandler( ClearAllButton.ClearedEvent, new RoutedEventHandler( SumClearedTarget ) );
            base.OnInitialized( e );
        }

        public ICommand NextCommand
        {
            get
            {
                return _nextCommand ??
                    ( _nextCommand = new RelayCommand( o => UIDispatcher.LoadSummaryOrReceivePaymentPage(), CanExecuteNext ) );
            }
        }

        bool CanExecuteNext( object obj )
        {
            // Both bounds are inclusive, and a null amount makes both comparisons false. With
            // PayMin 10 and PayMax 500, amounts of 10 and 500 pass, while 9, 501 and no input at
            // all do not.
            return ClientService.UserMoneyInput >= ClientService.PayInfo.PayMin &&
                ClientService.UserMoneyInput <= ClientService.PayInfo.PayMax;
        }

        private void EnterAmount()
        {
            // Touching the amount box always switches to the standard processor before the
            // keyboard opens, even when a preset amount had selected the VAT processor.
            ClientServiceManager.CurrentItem.CommissionProcessor = new CommissionProcessorStandart();
            UIDispatcher.ShowMoneyInputKeyboard( false );
        }

        private void SumTextBoxMouseUp( object sender, MouseButtonEventArgs e )
        {
            EnterAmount();
        }

        private void SumClearedTarget( object sender, RoutedEventArgs routedEventArgs )
        {
            // Both cash and input are cleared, so the check that follows finds no amount and
            // selects the standard processor with a free price.
            ClientServiceManager.CurrentItem.UserMoneyCash = null;
            ClientServiceManager.CurrentItem.UserMoneyInput = null;
            RemoveHandler( ClearAllButton.ClearedEvent, new RoutedEventHandler( SumClearedTarget ) );
            AddHandler( ClearAllButton.ClearedEvent, new RoutedEventHandler( SumClearedTarget ) );
            EnsureCorrectCommissionProcessor();
        }

        private void EnsureCorrectCommissionProcessor()
        {
            if ( ClientServiceManager.CurrentItem.UserMoneyInput.HasValue )
            {
                ClientServiceManager.CurrentItem.CommissionProcessor = new CommissionProcessorVat();
                ClientServiceManager.CurrentItem.IsFixedPrice = true;
            }
            else
            {
                ClientServiceManager.CurrentItem.CommissionProcessor = new CommissionProcessorStandart();
                ClientServiceManager.CurrentItem.IsFixedPrice = false;
            }
        }

        private void BackClick( object sender, RoutedEventArgs e )
        {
            // The last service validation is cleared before the entry page loads.
            Context.ModuleContext.ClientServiceContext.ClearLastServiceValidation();
            UIDispatcher.LoadEntryPage();
        }

        protected override void DialogAccept(object sender)
        {
            UIDispatcher.LoadSummaryOrReceivePaymentPage();
        }

        protected override void DialogOK(object sender)
        {
            UIDispatcher.LoadSummaryOrReceivePaymentPage();
        }
    }
}
