/*
 * Stores advertising content: play list file names, news, weather and currency rates. Each kind is
 * replaced through its own Update method and read back through a property.
 */
using System.Collections.Generic;
using Garvifen.Common.BusinessObjects;

namespace Interfaces.DB
{
    public interface IDBAdvertisementManager
    {
        int PlayListFilesCount { get; }

        List<string> PlayListFiles { get; }

        List<string> News { get; }

        List<BigmirWeather> BigmirWeather { get; }
        List<BigmirCurrencyRate> CurrencyRates { get; }

        void UpdatePlayList(List<string> playList);

        void UpdateNews(IList<BigmirNews> news);

        void UpdateBigmirWeather(List<BigmirWeather> weathers);

        void UpdateCurrencyRates(List<BigmirCurrencyRate> rates);
    }
}
