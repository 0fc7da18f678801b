/*
 * Supplies the banners of one BannerType. They come from the database banner manager when it holds
 * any of that type, and otherwise from a banner list defined in a BannerSettings.xml resource
 * bundled with the Repositories assembly. The database manager is resolved on first use, and the
 * parsed resource list is cached after its first successful read. Lookup and parsing failures are
 * logged through the shared repository logger and reported as null, which callers treat as "no
 * banners".
 */
namespace Repositories
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Resources;
    using System.Xml.Linq;
    using Interfaces.DB;
    using Interfaces.Repository;
    using log4net;
    using Garvifen.Common.BusinessObjects;
    using Utilities;
    using Utilities.ExtensionHelpers;
    
    /// <summary>
    /// Репозиторий баннеров.
    /// </summary>
    internal class BannerRepository : Repository, IBannerRepository
    {
        #region Private logger
        /// <summary>
        /// The DBBannerManager interface providing access to banner database.
        /// </summary>
        private IDBBannerManager bannerProvider;

        #endregion

        #region Private members

        /// <summary>
        /// Массив предопределенных баннеров.
        /// </summary>
        private Banner[] predefinedBanners;

        #endregion

        #region Public members

        /// <summary>
        /// Закачанные баннеры.
        /// </summary>
        protected IDBBannerManager BannerProvider
        {
            get
            {
                // Resolved on first access and then reused for the life of the repository.
                return this.bannerProvider ?? (this.bannerProvider = DependencyManager.Resolve<IDBBannerManager>());
            }
        }

        /// <summary>
        /// Декларированные заранее баннеры.
        /// </summary>
        public Banner[] PredefinedBanners
        {
            get
            {
                // A null result is not cached, so a missing or unreadable resource is looked up
                // again on every access.
                return this.predefinedBanners ?? (this.predefinedBanners = this.GetPredefinedServiceBannerList());
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Коллекция баннеров, определенных заранее.
        /// </summary>
        /// <returns>
        /// Массив баннеров или null, если они не существуют
        /// </returns>
        private Banner[] GetPredefinedServiceBannerList()
        {
            try
            {
                // Relative pack-style URI naming the BannerSettings.xml resource inside the
                // Repositories assembly.
                StreamResourceInfo bannerSettingsInfo = Application.GetResourceStream(new Uri("Repositories;component/Banner/BannerSettings.xml", UriKind.Relative));
                if (bannerSettingsInfo != null)
                {
                    var xmlFileString = string.Empty;
                    using (StreamReader reader = new StreamReader(bannerSettingsInfo.Stream))
                    {
                        xmlFileString = reader.ReadToEnd();
                    }

                    // Expects a Banners root holding Banner elements, and the null-conditional
                    // operators turn a missing root into null instead of an exception. Each
                    // attribute goes through the extension helpers, and the numeric ReferenceType
                    // and Type values are cast to their enums. The image path is the current
                    // directory with the Image attribute appended as written.
                    return XDocument.Parse(xmlFileString).Element("Banners")?.Elements("Banner")?.Select(o => new Banner
                        {
                            Id = o.Attribute("BannerId").ToIntValue(),
                            ImagePath = new Uri(Environment.CurrentDirectory + o.Attribute("Image").ToStringValue()),
                            ReferenceObjectId = o.Attribute("ReferenceId").ToIntValue(),
                            ReferenceType = (ReferenceTypes)o.Attribute("ReferenceType").ToIntValue(),
                            BannerType = (BannerType)o.Attribute("Type").ToIntValue()
                        }).ToArray();
                }

                return null;
            }
            catch (Exception ex)
            {
                // Any resource or XML error is logged and treated as "no predefined banners".
                Logger.Error("Ошибка считывания определений баннеров", ex);
                return null;
            }
        }

        /// <summary>
        /// Коллекция баннеров, закачанных из БД.
        /// </summary>
        /// <returns>
        /// Массив баннеров или null, если они не существуют
        /// </returns>
        private Banner[] BannersFromDB
        {
            get
            {
                var list = this.BannerProvider.Banners;
                // An empty database list becomes null, which BannersForType treats the same as
                // having no database banners.
                return list.Count > 0 ? list.ToArray() : null;
            }
        }

        #endregion

        #region IBannerRepository members

        /// <summary>
        /// Получить все enabled баннеры для указанного типа.
        /// </summary>
        /// <param name="type">
        /// Тип баннера
        /// </param>
        /// <returns>
        /// Массив баннеров или null, если они не существуют
        /// </returns>
        public Banner[] BannersForType(BannerType type)
        {
            try
            {
                var bannersDB = this.BannersFromDB;
                // Database banners take precedence as a whole: if the database holds even one
                // banner of the requested type, only database banners are returned. For example,
                // one database banner and three predefined banners of the type give just the
                // database banner.
                if (bannersDB != null && bannersDB.Any(o => o.BannerType == type))
                {
                    return bannersDB.Where(o => o.BannerType == type).ToArray();
                }

                var bannersPD = this.PredefinedBanners;
                if (bannersPD != null && bannersPD.Any(o => o.BannerType == type))
                {
                    // Reached only when the database has no banner of the type.
                    return bannersPD.Where(o => o.BannerType == type).ToArray();
                }
            }
            catch (Exception ex)
            {
                // Errors from the database manager or from resource parsing land here, and the
                // method returns null.
                BannerRepository.Logger.Error(ex.Message, ex);
            }

            // Also returned when neither source has a banner of the requested type.
            return null;
        }

        #endregion
    }
}
