/*
 * Minimal validator control: stack or return the current bill, and report whether money is being
 * received.
 */
namespace Interfaces.CashValidator
{
    /// <summary>
    /// Прототип для модуля по работе с валидатором.
    /// </summary>
    public interface IBaseCashValidator
    {
        void StackBill();
        void ReturnBill();
        bool IsReceivingMoney { get; }
    }
}
