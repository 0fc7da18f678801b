/*
 * Event data raised at validator power-up. Two read-only flags report whether a bill was found in
 * the validator and whether one was found in the stacker; both are fixed at construction.
 */
using System;

namespace Interfaces.CashValidator.Events
{
    public class PowerUpEventArgs : EventArgs
    {
        private readonly bool bBillInValidator;
        private readonly bool bBillInStacker;

        public PowerUpEventArgs(bool bBillInValidator, bool bBillInStacker)
        {
            this.bBillInValidator = bBillInValidator;
            this.bBillInStacker = bBillInStacker;
        }

        public bool BillInValidator
        {
            get
            {
                return bBillInValidator;
            }
        }

        public bool BillInStacker
        {
            get
            {
                return bBillInStacker;
            }
        }
    }
}
