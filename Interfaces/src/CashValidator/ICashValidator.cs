/*
 * Defines the contract for a banknote acceptor driver. It covers opening and closing a port,
 * enabling or disabling acceptance, polling device state, and looking up bills by index or by
 * denomination and currency. Each device state is exposed three ways: an event, an On method
 * taking the matching event arguments, and a Callback method taking one object. Those three lists
 * must stay in step whenever a state is added. The state, currency, reject and failure values all
 * come from the enums in Interfaces.CashValidator.Enums.
 */
using Interfaces.CashValidator.Enums;
using Interfaces.CashValidator.Events;
using System;

namespace Interfaces.CashValidator
{
    public interface ICashValidator : IBaseCashValidator
    {
        /// <summary>
        /// Events typed with plain EventHandler carry no payload, while PowerUp, Busy,
        /// RejectingBill, BillJammed, Failure, EscrowBill, BillStacked and BillReturned carry their
        /// data in dedicated EventArgs types.
        /// </summary>
        event EventHandler<PowerUpEventArgs> PowerUp;
        event EventHandler Initializing;
        event EventHandler Idling;
        event EventHandler AcceptingBill;
        event EventHandler StackingBill;
        event EventHandler ReturningBill;
        event EventHandler HoldingBill;
        event EventHandler Disabled;
        event EventHandler<BusyEventArgs> Busy;
        event EventHandler<RejectingBillEventArgs> RejectingBill;
        event EventHandler CassetteFull;
        event EventHandler CassetteRemoved;
        event EventHandler<BillJammedEventArgs> BillJammed;
        event EventHandler Cheated;
        event EventHandler Pause;
        event EventHandler<FailureEventArgs> Failure;
        event EventHandler<EscrowBillEventArgs> EscrowBill;
        event EventHandler<BillStackedEventArgs> BillStacked;
        event EventHandler<BillReturnedEventArgs> BillReturned;

        string PartNumber { get; }
        string SerialNumber { get; }
        byte[] AssetNumber { get; }
        /// <summary>
        /// ValidatorState.Undefined is 0, the default value of the enum, so an unset state field
        /// reads as Undefined.
        /// </summary>
        ValidatorState CurrentState { get; }
        int MaxBillIndex { get; }
        bool IsOpen { get; }
        Validators ValidatorType { get; }
        string PortName { get; set; }

        void OnPowerUp(PowerUpEventArgs e);
        void OnInitializing();
        void OnIdling();
        void OnAcceptingBill();
        void OnStackingBill();
        void OnReturningBill();
        void OnHoldingBill();
        void OnDisabled();
        void OnBusy(BusyEventArgs e);
        void OnRejectingBill(RejectingBillEventArgs e);
        void OnCassetteFull();
        void OnCassetteRemoved();
        void OnBillJammed(BillJammedEventArgs e);
        void OnCheated();
        void OnPause();
        void OnFailure(FailureEventArgs e);
        void OnEscrowBill(EscrowBillEventArgs e);
        void OnBillStacked(BillStackedEventArgs e);
        void OnBillReturned(BillReturnedEventArgs e);

        /// <summary>
        /// The Callback variants take a single object, which matches the
        /// System.Threading.WaitCallback and TimerCallback signature, so any payload reaches them
        /// untyped and must be cast.
        /// </summary>
        void OnPowerUpCallback(object arg);
        void OnInitializingCallback(object arg);
        void OnIdlingCallback(object arg);
        void OnAcceptingBillCallback(object arg);
        void OnStackingBillCallback(object arg);
        void OnReturningBillCallback(object arg);
        void OnHoldingBillCallback(object arg);
        void OnDisabledCallback(object arg);
        void OnBusyCallback(object arg);
        void OnRejectingBillCallback(object arg);
        void OnCassetteFullCallback(object arg);
        void OnCassetteRemovedCallback(object arg);
        void OnBillJammedCallback(object arg);
        void OnCheatedCallback(object arg);
        void OnPauseCallback(object arg);
        void OnFailureCallback(object arg);
        void OnEscrowBillCallback(object arg);
        void OnBillStackedCallback(object arg);
        void OnBillReturnedCallback(object arg);

        void Open();
        void Close();
        void Reset();
        void Disable();
        void Enable(bool bEscrow);
        void HoldBill();

        bool IsBillSupported(int index);
        BillInfo GetBillInfo(int index);
        /// <summary>
        /// Bill lookups work in both directions: GetBillInfo(int) and GetBillIndex, or GetBillInfo
        /// by a ulong denomination, which cannot be negative, plus a ValidatorCurrency.
        /// </summary>
        BillInfo GetBillInfo(ulong ulDenom, ValidatorCurrency validatorCurrency);
        string GetRejectCodeDescr(ValidatorRejectCode code);
        string GetFailureCodeDescr(ValidatorFailureCode code);
        int GetBillIndex(ulong ulDenom, ValidatorCurrency validatorCurrency);
        /// <summary>
        /// The country code arrives as a char array, and ValidatorCurrency.UNK (0) is the member
        /// available for a code with no match.
        /// </summary>
        ValidatorCurrency GetCurrency(char[] countryCode);
        /// <summary>
        /// Poll returns both results through ref parameters, the new ValidatorState and one data
        /// byte, so callers must initialise both variables before the call.
        /// </summary>
        void Poll(ref ValidatorState validatorState, ref byte data);
        void Detect();
        bool Identify();
        void InitializeBillTable();
        void UpdateBillTable();

    }
}
