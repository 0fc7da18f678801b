/*
 * Source of advertising banners, read one at a time through NextBanner, with a settable BannerType
 * alongside.
 */
using Garvifen.Common.BusinessObjects;

namespace Interfaces
{
    public interface IBannerProvider
    {
        /// <summary>
        /// Информация о следующем рекламном баннере
        /// </summary>
        Banner NextBanner { get; }
        BannerType Type { get; set; }
    }
}
