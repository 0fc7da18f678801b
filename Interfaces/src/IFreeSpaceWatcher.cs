/*
 * Initializable monitor exposing the last free space reading, its minimum limit and an error flag.
 */
namespace Interfaces
{
    public interface IFreeSpaceWatcher: IInitializable

    {
        bool HasError { get; }

        long LastFreeSpace { get; }

        long MinimumLimit { get; }
    }
}
