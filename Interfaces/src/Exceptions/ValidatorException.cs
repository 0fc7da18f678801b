/*
 * Exception for cash validator errors that always carries a ValidatorStatusCode, set by both
 * constructors and read-only afterward. Only the second constructor sets a message; without one,
 * Message falls back to the runtime's generic text.
 */
using System;
using Interfaces.CashValidator.Enums;

namespace Interfaces.Exceptions
{
    public class ValidatorException : Exception
    {
        private ValidatorStatusCode _validatorStatusCode;

        public ValidatorException(ValidatorStatusCode code)
        {
            _validatorStatusCode = code;
        }

        public ValidatorException(ValidatorStatusCode code, string message) : base(message)
        {
            _validatorStatusCode = code;
        }

        public ValidatorStatusCode ValidatorStatusCode
        {
            get
            {
                return _validatorStatusCode;
            }
        }
    }
}
