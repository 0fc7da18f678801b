/*
 * Validation of a client service's payment details, run directly through Validate or started
 * through BeginValidate, with ValidationThreadProcess taking the same ValidationParam. Abort stops
 * it, and events report start, completion, failure and change. It also sets and closes a kiosk
 * lock for a service.
 */
using System;
using Garvifen.Common.BusinessObjects.NonCashPayments;
using Garvifen.Common.BusinessObjects.Validation;
using Interfaces.ClientService;
using Garvifen.Common.BusinessObjects;

namespace Interfaces.RequisitesValidation
{
    public interface IRequisitesValidator
    {
        bool ValidationInProgress { get; }
        bool NeedOnlineValidation { get; }
        /// <summary>
        /// Write-only: it has a setter and no getter.
        /// </summary>
        bool IsLastServiceValid { set; }
        void Abort();
        void ValidationThreadProcess(ValidationParam validationParam);
        /// <summary>
        /// validationParam is optional and defaults to null.
        /// </summary>
        void BeginValidate(ValidationParam validationParam = null);
        void SetNewKioskLock(IClientService serviceVariable = null);
        void CloseKioskLock(IClientService serviceVariable = null);
        OutValidateArgs Validate(IClientService var);
        event EventHandler ValidationStarted;
        event EventHandler<ValidationEventArgs> ValidationCompleted;
        event EventHandler<ValidationEventArgs> ValidationFailed;
        event EventHandler<RequisiteValidationArgs> ValidationChanged;
        ValidationParam CurrentValidationData { get; }
    }
}
