/*
 * Mutable record of one bill's denomination, currency and flags, held in public fields with no
 * checks.
 */
namespace Interfaces.CashValidator.Enums
{
    public class BillInfo
    {
        public ulong UlDenomination;
        public ValidatorCurrency ValidatorCurrency;
        public bool BEnabled;
        public bool BEscrow;
        public bool BHighSecurity;
        public bool BFake;
    }
}
