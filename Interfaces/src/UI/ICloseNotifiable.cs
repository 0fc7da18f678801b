/*
 * Lets an object be told its window is closing, through one call with no arguments.
 */
namespace Interfaces.UI
{
    public interface ICloseNotifiable
    {
        void WindowClosing();
    }
}
