/*
 * Event data for a bill being rejected. It holds one ValidatorRejectCode, stored in a readonly
 * field at construction and unchangeable afterward.
 */
using System;
using Interfaces.CashValidator.Enums;

namespace Interfaces.CashValidator.Events
{
    public class RejectingBillEventArgs : EventArgs
    {
        private readonly ValidatorRejectCode validatorRejectCode;

        public RejectingBillEventArgs(ValidatorRejectCode validatorRejectCode)
        {
            this.validatorRejectCode = validatorRejectCode;
        }

        public ValidatorRejectCode ValidatorRejectCode
        {
            get
            {
                return validatorRejectCode;
            }
        }
    }
}
