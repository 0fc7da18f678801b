/*
 * Event data for a bill held in escrow, with its denomination and currency fixed at construction.
 * Both values are read-only afterward, and the denomination is unsigned, so every handler sees the
 * same bill.
 */
using System;
using Interfaces.CashValidator.Enums;

namespace Interfaces.CashValidator.Events
{
    public class EscrowBillEventArgs : EventArgs
    {
        private readonly ulong ulDenom;
        private readonly ValidatorCurrency validatorCurrency;

        public EscrowBillEventArgs(ulong ulDenom, ValidatorCurrency validatorCurrency)
        {
            this.ulDenom = ulDenom;
            this.validatorCurrency = validatorCurrency;
        }

        public ulong Denomination
        {
            get
            {
                return ulDenom;
            }
        }

        public ValidatorCurrency ValidatorCurrency
        {
            get
            {
                return validatorCurrency;
            }
        }
    }
}
