/*
 * Event data for a stacked bill. Denomination, currency and a fake flag are copied into readonly
 * fields at construction and exposed through getters only, and the unsigned denomination can never
 * be negative.
 */
using System;
using Interfaces.CashValidator.Enums;

namespace Interfaces.CashValidator.Events
{
    public class BillStackedEventArgs : EventArgs
    {
        private readonly ulong ulDenom;
        private readonly ValidatorCurrency validatorCurrency;
        private readonly bool fake;

        /// <summary>
        /// Fake defaults to false, so callers that omit it report a genuine bill.
        /// </summary>
        public BillStackedEventArgs(ulong ulDenom, ValidatorCurrency validatorCurrency, bool fake = false )
        {
            this.ulDenom = ulDenom;
            this.validatorCurrency = validatorCurrency;
            this.fake = fake;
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

        public bool Fake
        {
            get { return fake; }
        }
    }
}
