/*
 * Screen page that reacts to payment receiver errors, validation results, dialog results and
 * timeouts, and says whether header, footer, bank info and timer show.
 */
using Garvifen.Common.BusinessObjects.Validation;
using Interfaces.Event.Dialog;
using Interfaces.RequisitesValidation;

namespace Interfaces.UI.Interfaces
{
    /// <summary>
    /// Inherits TimerTimeout from ITimeoutNotifiable.
    /// </summary>
    public interface IPage : ITimeoutNotifiable
    {
        void PaymentsReceiverStateError();
        void ValidationChanged(ValidationResult result);
        /// <summary>
        /// Settable as well as pushed through ValidationChanged.
        /// </summary>
        ValidationResult CurrentValidationResult { get; set; }
        int Timeout { get; set; }
        bool NextButtonEnabled { get; set; }
        IRequisitesValidator RequisitesValidator { get; }
        bool ShowHeader { get; }
        bool ShowFooter { get; }
        bool ShowBankInfo { get; }
        bool ShowTimer { get; }
        void HandleDialogResult(DialogEventArgs args);
    }
}
