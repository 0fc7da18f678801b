/*
 * Contract for the cash payment receiver, which joins the bill validator, the printers and the
 * payment service. Its events follow a payment from start, through permission, each accepted bill
 * and amount checks, to an OK or cancelled close. State, ErrorType, BillValidatorState and
 * PrinterState report its condition, and BillStackingHandle exposes a WaitHandle alongside
 * IsBillStackingInProgress. It derives from IInitializable and INotifyPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Interfaces.CashValidator;
using Interfaces.CashValidator.Enums;
using Interfaces.ClientService;
using Interfaces.Modules;
using Interfaces.PaymentReceiver.Event;
using Interfaces.Printers;
using Garvifen.Common.BusinessObjects;
using PrinterState = Interfaces.Printers.Enum.PrinterState;

namespace Interfaces.PaymentReceiver
{
    public interface IPaymentsReceiver : INotifyPropertyChanged, IInitializable
    {
        #region Properties
        event EventHandler StateError, StateIdle, ServiceUnavailable;
        event EventHandler<PaymentEventArgs> PaymentStarted;
        event EventHandler PaymentAllowed, PaymentProhibited;
        event EventHandler<PaymentEventArgs> BillAccepted;
        event EventHandler PaymentOkClosed, PaymentCancelClosed;
        event EventHandler ValidatorIdle;
        event EventHandler ValidatorBusy;
        /// <summary>
        /// FirstBillIncorrect and BillIncorrect carry NominalEventArgs, while BillAccepted carries
        /// PaymentEventArgs.
        /// </summary>
        event EventHandler<NominalEventArgs> FirstBillIncorrect;
        event EventHandler<NominalEventArgs> BillIncorrect;
        event EventHandler<MessageEventArgs> MessageShow;
        event EventHandler<AmountEventArgs> PaymentAmountExceeded;
        event EventHandler<AmountEventArgs> PaymentAmountLess;
        event EventHandler<AmountEventArgs> AllPaymentAmountMoreAllMaxPay;
        event EventHandler Initialized;
        event EventHandler NeedAdditionalService;
        event EventHandler BillStackingComplete;

        PrState State { get; }
        PR_ERROR_TYPE ErrorType { get; }
        ICashValidator Validator { get; }
        IPrinter DefaultPrinter { get; }
        List<IPrinter> Printers { get; }
        String PaymentReceiverError { get; set; }
        ValidatorState BillValidatorState { get; }
        String PaymentsServiceURL { get; }
        PrinterState PrinterState { get; }
        bool ServiceMenuActive { get; set; }
        bool IsCassettedRemoved { get; set; }
        /// <summary>
        /// Declared as decimal?, so readers must allow for null.
        /// </summary>
        decimal? CurrentDenomination { get; }
        bool IsBillStackingInProgress { get; }
        bool CanSearchPrinter { get; set; }
        bool CanTestPrint { get; set; }
        int? UnsuccessfulTries { get; set; }
        /// <summary>
        /// Settable here, whereas ICheckPrint exposes DigitalSignature as get-only.
        /// </summary>
        string DigitalSignature { get; set; }
        WaitHandle BillStackingHandle { get; }
        #endregion

        #region Search Printers

        void SearchPrinters();
        void BeginReceive();

        #endregion

        #region From main

        /// <summary>
        /// force is optional and defaults to false.
        /// </summary>
        void CompleteReceive(bool force = false);
        void CheckPaymentsAmount();
        void ClearAllImportantVars();

        #endregion

        #region Print Checks

        void PrintChecks();
        void PrintCheck(string check);

        #endregion

        void PrintXMLCheck(IClientService variable);
        void PrintEditPaymentCheck(IList<Variable> editPayVar, ServiceInfo servInfo);
        /// <summary>
        /// Takes the error type and a bool named set.
        /// </summary>
        void SetErrorType(PR_ERROR_TYPE setErrorType, bool set);
        /// <summary>
        /// Takes a duration in whole seconds; HoldBillInfinite is the form without a limit.
        /// </summary>
        void HoldBill(int seconds);
        void HoldBillInfinite();
        void SetState(PrState prState);
        void TryInstallNewCassette();
        void PayClientServices();
        /// <summary>
        /// sharedPayId is nullable and defaults to null, so it can be left out.
        /// </summary>
        void PayClientService(IClientService service, long? sharedPayId=null);
        /// <summary>
        /// printChecks defaults to false.
        /// </summary>
        void PayAndCloseCurrentItem(bool printChecks = false);
        bool SendPaymentNotification(PaymentNotification paymentNotification);
        void InitializeValidator(Validators device, string port);
        /// <summary>
        /// Takes the same IClientService argument as PrintXMLCheck and returns a string.
        /// </summary>
        string CreateXMLCheck(IClientService variable);
    }
}
