/*
 * Page contract for finishing money reception. The force argument is false unless the caller
 * passes true.
 */
namespace Interfaces
{
    public interface IMoneyReceivePage
    {
        void CompleteReceive(bool force = false);
    }
}
