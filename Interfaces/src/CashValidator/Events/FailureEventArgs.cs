/*
 * Event data for a validator failure. It holds one ValidatorFailureCode, which the constructor
 * stores in a readonly field and the getter returns unchanged.
 */
using System;
using Interfaces.CashValidator.Enums;

namespace Interfaces.CashValidator.Events
{
    public class FailureEventArgs : EventArgs
    {
        private readonly ValidatorFailureCode validatorFailureCode;

        public FailureEventArgs(ValidatorFailureCode validatorFailureCode)
        {
            this.validatorFailureCode = validatorFailureCode;
        }

        public ValidatorFailureCode ValidatorFailureCode
        {
            get
            {
                return validatorFailureCode;
            }
        }
    }
}
