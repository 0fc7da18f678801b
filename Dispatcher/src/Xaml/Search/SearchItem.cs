/*
 * Wraps one searchable service for the result list. It exposes the service's search keys as the
 * text to match, its ID, its payment count used for ranking, and a logo. Position and Length are
 * written by the search to mark where the typed text matched.
 */
using Garvifen.Common.BusinessObjects;
using Dispatcher.Helpers;
using System.Windows.Media.Imaging;
using Dispatcher.Context;

namespace Dispatcher.Xaml.Search
{
    public class SearchItem
    {
        // ReSharper disable once UnusedMember.Global
        public string DisplayText
        {
            get
            {
                return ServiceInfo.Service.SearchKeys;
            }
        }

        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public int Position { get; set; }

        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public int Length { get; set; }

        // ReSharper disable once UnusedMember.Global
        public int ServiceID
        {
            get
            {
                return ServiceInfo.Service.ServiceID;
            }
        }

        // ReSharper disable once UnusedMember.Global
        public BitmapImage LogoBrush
        {
            get
            {
                // Looked up on every read; when the cache has no image for the logo, the
                // repository's no-image bitmap is shown instead.
                var logoUri = UIDispatcher.GetServiceLogoImage(ServiceID);
                return ModuleContext.CachedImageRepository.GetBitmapImage(logoUri) ?? ModuleContext.CachedImageRepository.NoImageBitmap;
            }
        }

        public ServiceInfo ServiceInfo { get; private set; }

        // ReSharper disable once UnusedMember.Global
        public int PaymentCount
        {
            get
            {
                return ServiceInfo.PaymentCount;
            }
        }

        public SearchItem(ServiceInfo item)
        {
            ServiceInfo = item;
        }
    }
}
