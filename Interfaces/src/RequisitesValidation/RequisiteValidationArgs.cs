/*
 * Event data for the outcome of a requisite validation. Status and parameters are fixed at
 * construction, while the message stays writable by any handler.
 */
using System;
using Garvifen.Common.BusinessObjects.Validation;

namespace Interfaces.RequisitesValidation
{
    public class RequisiteValidationArgs : EventArgs
    {
        public RequisiteValidationArgs(ValidationStatus status, ValidationParam paremeters, string message)
        {
            Status = status;
            Parameters = paremeters;
            Message = message;
        }

        public ValidationStatus Status { get; private set; }

        public ValidationParam Parameters { get; private set; }

        public string Message { get; set;}

        public ValidationResult Result
        {
            get
            {
                // Builds a new ValidationResult on every read, so it carries the Message as it is
                // at that moment; no instance is shared between reads.
                return new ValidationResult(Status, Parameters)
                           {
                               Message = Message
                           };
            }
        }
    }
}
