/*
 * Contract for objects that refresh themselves when Update is called.
 */
namespace Interfaces.UI.Interfaces
{
    public interface IUpdatable
    {
        void Update();
    }
}
