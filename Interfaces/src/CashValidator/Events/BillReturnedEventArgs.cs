/*
 * Event data for a returned bill, carrying its denomination and currency in readonly fields set
 * once by the constructor. It matches EscrowBillEventArgs member for member but is a separate
 * type, so handlers of each event receive distinct argument types.
 */
using System;
using Interfaces.CashValidator.Enums;

namespace Interfaces.CashValidator.Events
{
    public class BillReturnedEventArgs : EventArgs
    {
        private readonly ulong ulDenom;
        private readonly ValidatorCurrency validatorCurrency;

        public BillReturnedEventArgs(ulong ulDenom, ValidatorCurrency validatorCurrency)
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
