/*
 * Keeps the banner list, which is replaced as a whole through UpdateBanners.
 */
using System.Collections.Generic;
using Garvifen.Common.BusinessObjects;

namespace Interfaces.DB
{
    public interface IDBBannerManager
    {
        List<Banner> Banners { get; }
        void UpdateBanners(IList<Banner> banners);

    }
}
