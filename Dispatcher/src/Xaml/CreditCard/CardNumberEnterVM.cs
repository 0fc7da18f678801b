/*
 * View model for card number entry. Text is kept in step with the base AccountNumber: it is seeded
 * from AccountNumber on construction and writes back to it on every change. Next needs both a
 * complete input and agreement, and agreement starts out granted. On Next, the service parameter
 * NeedEnterPhoneNumber decides whether the phone entry page comes next or requisite validation
 * begins.
 */
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Interfaces;
using Garvifen.Common.BusinessObjects.Validation;
using System.Windows.Input;

namespace Dispatcher.Xaml.CreditCard
{
    public class CardNumberEnterVM : PageVM
    {
        private bool _isComplete;
        private bool _isAgreed;
        private string _text;
        private ICommand _nextCommand;

        public CardNumberEnterVM()
        {
            // Seeding through the property setter writes the same value back to AccountNumber and
            // raises a Text change notification.
            Text = AccountNumber;
            // Agreement starts as given, so only IsComplete gates Next until IsAgreed is cleared.
            IsAgreed = true;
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

        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                if ( _text != value )
                {
                    _text = value;
                    AccountNumber = _text;
                    NotifyPropertyChanged( "Text" );
                }
            }
        }

        public bool IsAgreed
        {
            get
            {
                return _isAgreed;
            }
            set
            {
                if ( _isAgreed != value )
                {
                    _isAgreed = value;
                    NotifyPropertyChanged( "IsAgreed" );
                }
            }
        }

        public ICommand NextCommand
        {
            get
            {
                return _nextCommand ?? ( _nextCommand = new RelayCommand( ExecuteNext, CanExecuteNext ) );
            }
        }

        bool CanExecuteNext( object o )
        {
            return IsComplete && IsAgreed;
        }

        void ExecuteNext( object o )
        {
            // The parameter defaults to false, so a service that lacks it goes straight to
            // validation.
            if ( ( (IServiceParametersProvider)ServiceDictionary ).GetValue<bool>( "NeedEnterPhoneNumber", false ) )
            {
                UIDispatcher.LoadPhoneEnterPage();
            }
            else
            {
                RequisitesValidator.BeginValidate();
            }
        }
    }
}
