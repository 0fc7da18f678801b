/*
 * View model for the receipt-by-email screen. The bound Content holds the typed address, and Next
 * sends an email payment notification for the payment id passed to the constructor or, when none
 * was given, for the last payment in the database. Each send shows a success or failure message
 * box. Successful sends are counted, and once the count passes five the model is marked sent. From
 * then on Next stays disabled, and Back returns to the services page instead of just closing the
 * dialog.
 */
using System.Windows.Input;
using Dispatcher.Annotations;
using Dispatcher.Commands;
using Dispatcher.Controls.Commands;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Containers;
using Dispatcher.Helpers;
using Interfaces.ClientService;
using Interfaces.DB;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Validation;
using Utilities;

namespace Dispatcher.Xaml.VelroTia
{
    public class EmailEnterVM : PageVM
    {
        private string _content;
        bool _isComplete;
        bool _isSent;
        private int _counter;
        ICommand _backCommand;
        ICommand _nextCommand;
        /// <summary>
        /// Payment whose receipt is sent. It stays null until ExecuteNext resolves it from the last
        /// payment, and that same id is then reused for every later send.
        /// </summary>
        private long? _payId;

        public EmailEnterVM(long? payId = null)
        {
          _payId = payId;
        }

        public string Content
        {
            get
            {
                return _content;
            }
            set
            {
                // Each new address is also copied into DisplayData and AccountNumber, so code
                // reading those base members sees the same text.
                if ( _content != value )
                {
                    _content = value;
                    DisplayData = value;
                    AccountNumber = value;
                    NotifyPropertyChanged( "Content" );
                }
            }
        }

        public bool IsComplete
        {
            get
            {
                return _isComplete;
            }
            set
            {
                if ( _isComplete != value )
                {
                    _isComplete = value;
                    NotifyPropertyChanged( "IsComplete" );
                }
            }
        }

        public ICommand BackCommand
        {
            get
            {
                return _backCommand ?? (_backCommand = new RelayCommand( ExecuteBack ));
            }
        }

        void ExecuteBack( [CanBeNull]object obj )
        {
            if ( _isSent )
            {
                UIDispatcher.LoadServicesPage();
            }
            else
            {
                UIDispatcher.CloseDialogWindow();
            }
        }

        public ICommand NextCommand
        {
            get
            {
                return _nextCommand ?? (_nextCommand = new RelayCommand( ExecuteNext, CanExecuteNext ));
            }
        }

        bool CanExecuteNext( object o )
        {
            // Next is enabled only when the input is complete and the send limit has not been
            // reached.
            return IsComplete && !_isSent;
        }
        private long GetLastPaidPayId()
        {
            Payment pay = DependencyManager.Resolve<IDBPaymentManager>().GetLastPayment();
            // Returns the parent payment's id when the last payment has one, otherwise the
            // payment's own id.
            return pay.ParentPayID ?? pay.PayID;
        }

        void ExecuteNext( [CanBeNull]object o )
        {
            if ( PaymentCommands.Result.HasValue )
            {
                UIDispatcher.LoadServicesPage();
            }
           _payId = _payId ?? GetLastPaidPayId();
            var pn = new PaymentNotification() { PayId = _payId.Value, NotifyBy = NotificationType.Email, Recipient = Content };

            PaymentCommands.SendPaymentNotifictaion.Execute( pn );
            // A null Result matches neither case, so no message is shown and nothing is counted.
            switch ( PaymentCommands.Result )
            {
                case true:
                    UIDispatcher.ShowTextMessageBox( 1818, 10 );
                    // Only successes are counted. After the sixth success _counter is 6, so
                    // _isSent becomes true, which disables Next and changes what Back does.
                    this._counter++;
                    if ( _counter > 5 )
                    {
                        this._isSent = true;
                    }
                    break;
                case false:
                    UIDispatcher.ShowTextMessageBox( 1819, 10 );
                    break;
            }
        }
    }
}
