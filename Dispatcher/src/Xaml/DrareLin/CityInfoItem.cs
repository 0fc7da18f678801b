/*
 * Plain pair of a city id and a display name, both strings.
 */
namespace Dispatcher.Xaml.Drarelin
{
    public class CityInfoItem
    {
        public string CityId { get; set; }
        public string CityName { get; set; }
    }
}
