/*
 * Looks up a bank name from the given info. It returns success as a bool and passes the name back
 * through an out parameter.
 */
namespace Interfaces
{
    public interface IBNCController
    {
        bool GetBankNameByMFO(string info, out string bankName);
    }
}
