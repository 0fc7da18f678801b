/*
 * Lets an object be told a timer ran out, through one call; IPage inherits it.
 */
namespace Interfaces.UI
{
    public interface ITimeoutNotifiable
    {
        void TimerTimeout();
    }
}
