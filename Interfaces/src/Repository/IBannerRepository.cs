/*
 * Returns the banners for a given banner type as an array.
 */
using Garvifen.Common.BusinessObjects;

namespace Interfaces.Repository
{
    public interface IBannerRepository
    {
        Banner[] BannersForType(BannerType type);
    }
}
