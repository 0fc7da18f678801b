/*
 * Stand-in for the AdvertisementMonitor library, the player of adverts on the kiosk's second
 * monitor, which is not in the repository. The kiosk only registers the player as
 * IAdvertisementPlayer and calls none of its members, so this one has none and plays nothing.
 */
namespace AdvertisementMonitor
{
    public interface IAdvertisementPlayer
    {
    }

    public class AdvertisementPlayer : IAdvertisementPlayer
    {
    }
}
