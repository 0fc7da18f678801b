/*
 * Chooses which banner the kiosk screen shows next, from the banners of the provider's Type, which
 * are loaded once through the banner repository. Each read of NextBanner tries three sources in
 * order. First, a banner that a payment service both names in its "BannerId" setting and reserves
 * with "UseOwnBannersOnly". Then, a banner named by a service at or after a position that moves
 * forward by one on every call. Last, a random DEAD-mode banner, preferring ones not yet shown.
 * Every banner returned is added to the used list and counted in statistics, all under one lock so
 * the position counter and used list stay consistent across callers.
 */
namespace Repositories
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Interfaces;
    using Interfaces.ClientService;
    using Interfaces.Repository;
    using log4net;
    using Garvifen.Common.BusinessObjects;
    using Utilities;
    using Utilities.ExtensionHelpers;

    /// <summary>
    /// Провайдер баннеров.
    /// </summary>
    internal class BannerProvider : IBannerProvider
    {
        /// <summary>
        /// Current banner index during iterative call of NextBanner.
        /// </summary>
        private int currentIdx;

        #region Serivce member

        /// <summary>
        /// Логирование.
        /// </summary>
        private readonly ILog logger = LogManager.GetLogger("BannerProvider");

        /// <summary>
        /// An object to synchronize access to shared resources.
        /// </summary>
        private readonly object locker = new object();

        /// <summary>
        /// Менеджер услуг.
        /// </summary>
        private readonly IClientServiceManager serviceManager = DependencyManager.Resolve<IClientServiceManager>();

        /// <summary>
        /// The banner repository.
        /// </summary>
        private readonly IBannerRepository bannerRepository = DependencyManager.Resolve<IBannerRepository>();

        /// <summary>
        /// The statistic accounter to access statistic manager.
        /// </summary>
        private readonly Interfaces.Statistic.IStatisticAccounter statisticAccounter = DependencyManager.Resolve<Interfaces.Statistic.IStatisticAccounter>();

        /// <summary>
        /// The service dictionary to get XML settings.
        /// </summary>
        private readonly IServiceDictionary serviceDictionary = DependencyManager.Resolve<IServiceDictionary>();
        #endregion//Serivce member
        
        /// <summary>
        /// Banners from XML or BD used in current session.
        /// </summary>
        private readonly List<Banner> usedBanners = new List<Banner>();

        #region Private members

        // Banners container.
        private Banner[] bannersInner;

        // Service universal random number generator.
        private static readonly Random Random = new Random();

        // Type of banners members to provide.
        private BannerType type = BannerType.DEAD;

        #endregion


        #region Public members

        /// <summary>
        /// Тип баннеров, которые будет предоставлять провайдер.
        /// </summary>
        public BannerType Type
        {
            get
            {
                return this.type;
            }

            set
            {
                this.type = value;
            }
        }

        /// <summary>
        /// Массив баннеров заддан, указанный в провайдере типом баннера.
        /// </summary>
        public Banner[] Banners
        {
            get
            {
                // The array is fetched only while nothing is cached, so Type must be set before
                // the first read; if the repository returns null, the fetch is tried again on the
                // next read.
                if (this.bannersInner == null && this.bannerRepository != null)
                {
                    this.bannersInner = this.bannerRepository.BannersForType(this.Type);
                }

                return this.bannersInner;
            }
        }

        /// <summary>
        /// Получить следующий допустимый баннер.
        /// </summary>
        public Banner NextBanner
        {
            get
            {
                // Callers are serialized because every call changes currentIdx and usedBanners.
                lock (this.locker)
                {
                    // Declared outside the try so the finally block can see which banner, if any,
                    // is being returned.
                    Banner result = null;
                    try
                    {
                        var banners = this.Banners;
                        // With no banners of this type every lookup is skipped and the call ends
                        // in the "no banner found" log and null.
                        if (!banners.IsEmpty()) 
                        {
                            // check authorized banners refs.
                            result = this.serviceManager.ClientServices.Select(o => {
                                    // Services are taken in ClientServices order, and the first
                                    // one whose own-banners rule yields a banner wins, even if
                                    // later services also have one.
                                    var bannerId = this.serviceDictionary.GetValue<int?>(o.ServiceId, "BannerId");
                                    var onlyOwned = this.serviceDictionary.GetValue<bool>(o.ServiceId, "UseOwnBannersOnly");

                                    // return if it's set.
                                    if (bannerId.HasValue && onlyOwned)
                                    {
                                        // The comparison against the nullable id is lifted; an id
                                        // that matches no loaded banner yields null here, so the
                                        // next service is tried.
                                        return banners.FirstOrDefault(b => b.Id == bannerId);
                                    }

                                    return null;
                                }).FirstOrDefault(o => o != null);


                            // A reserved banner is returned at once; the finally block still
                            // records it.
                            if (result != null)
                            {
                                return result;
                            }
                            
                            // look for a banner bound to a service, starting from the next position
                            for (var idx = this.currentIdx++; idx < serviceManager.ClientServices.Count; idx++)
                            {
                                // The scan starts at currentIdx, which then grows by one, so the
                                // first call scans from service 0 and the second from service 1.
                                // Once the counter reaches ClientServices.Count the scan body
                                // never runs, and only the random choice below remains.
                                var service = serviceManager.ClientServices[idx];
                                var bannerId = this.serviceDictionary.GetValue<int?>(service.ServiceId, "BannerId");
                                if (bannerId.HasValue)
                                {
                                    // found banner.
                                    result = banners.FirstOrDefault(o => o.Id == bannerId.Value);
                                    // The first service whose id matches a loaded banner ends the
                                    // scan; ids with no matching banner are logged as warnings and
                                    // the scan goes on.
                                    if (result != null)
                                    {
                                        break;
                                    }

                                    this.logger.WarnFormat("Баннер {0} не найден", bannerId);
                                }
                            }

                            // take a random dead mode banner
                            if (result == null)
                            {
                                // Only banners with ShowMode DEAD take part in the random choice.
                                var dead = banners.Where(o => o.ShowMode == BannerShowMode.DEAD).ToArray();

                                // list of not used dead mode
                                var candidates = dead.Length > this.usedBanners.Count ? dead.Except(this.usedBanners).ToArray() : dead;
                                // While there are more DEAD banners than entries in usedBanners,
                                // already used ones are removed: for example, 5 DEAD banners and 2
                                // used ones leave 3 candidates. Otherwise all DEAD banners are
                                // candidates again. Random is static, so all providers share one
                                // sequence, and Next returns an index from 0 to Length - 1.
                                var rnd = BannerProvider.Random.Next(0, candidates.Length);
                                result = candidates[rnd];
                            }
                            // return founded result.
                            if (result != null)
                            {
                                return result;
                            }
                        }

                        this.logger.Info("Ни один баннер не найден");
                        return null;
                    }
                    catch (Exception ex)
                    {
                        // Any failure during selection is logged and turned into a null result
                        // rather than propagating to the interface.
                        this.logger.Error(ex.Message, ex);
                        return null;
                    }
                    finally
                    {
                        // Runs on every exit path, so each banner handed out is added to
                        // usedBanners and reported to statistics as a Banner entry with its Id,
                        // once per return.
                        if (result != null)
                        {
                            this.usedBanners.Add(result);
                            this.statisticAccounter.Add(StatisticTypes.Banner, result.Id);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
