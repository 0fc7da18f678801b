/*
 * Keeps the interface language for the whole application. The current culture, its loaded
 * translation dictionary, the settings objects and the per-culture dictionary registry are all
 * static, so every instance sees and changes the same state. Dictionaries are registered per
 * culture first. LoadLanguage then picks the language stored in UI settings, or uk-UA when that is
 * empty or unregistered, and ChangeLanguage sets Culture, which loads the matching dictionary and
 * swaps it in. Swapping raises PropertyChanged for "Culture" so bound text refreshes, and the
 * Translate overloads pass the current service id so service-specific wording wins.
 */
namespace Repositories.Language
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Threading;

    using Interfaces.ClientService;
    using Interfaces.Language;
    using log4net;
    
    using SettingsConfig;

    using Utilities;

    /// <summary>
    /// Language control context class providing current language data.
    /// It works decorates current user control and has property provider reference.
    /// </summary>
    internal sealed class LanguageContext : ILanguageContext, INotifyPropertyChanged
    {
        #region Public Properties

        /// <summary>
        /// Default language ukrainian
        /// </summary>
        private string defaultLang = "uk-UA";
        /// <summary>
        /// Cached reference behind ClientServiceContext; unlike the settings references it belongs
        /// to the instance, not to the class.
        /// </summary>
        private IClientServiceContext clientServiceContext;

        /// <summary>
        /// Client Service context resolved.
        /// </summary>
        /// <value>An instance of the IClient Service Context.</value>
        public IClientServiceContext ClientServiceContext
        {
            get
            {
                // Resolved on first use; Translate needs it for the current service id.
                return this.clientServiceContext ?? (this.clientServiceContext = DependencyManager.Resolve<IClientServiceContext>());
            }
        }

        /// <summary>
        /// Setting resolved.
        /// </summary>
        public Settings Setting
        {
            get
            {
                // Cached in a static field, so the first instance that resolves Settings supplies
                // it to all others.
                return LanguageContext.setting ?? (LanguageContext.setting = DependencyManager.Resolve<Settings>());
            }
        }

        /// <summary>
        /// Language Setting Manager resolved.
        /// </summary>
        public SettingsManager SettingsManager
        {
            get
            {
                // Used to persist settings after uk-UA has been written back as the language.
                return LanguageContext.settingsManager ?? (LanguageContext.settingsManager = DependencyManager.Resolve<SettingsManager>());
            }
        }

        /// <summary>
        /// Логгер.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger("LanguageContext");

        /// <summary>
        /// Словарь языка.
        /// </summary>
        internal static readonly Dictionary<CultureInfo, LanguageDictionary> RegisteredDictionaries = new Dictionary<CultureInfo, LanguageDictionary>();

        /// <summary>
        /// Gets or sets Current Localization culture.
        /// </summary>
        public CultureInfo Culture
        {               
            get
            {
                // Null until a language has been set.
                return LanguageContext.cultureInfo;
            }

              set
              {
                  LanguageContext.Logger.WarnFormat("Установка языка {0}", value);
                  if (value == null)
                  {
                     // A null culture is rejected before any state changes.
                     throw new ArgumentNullException("value");
                  }

                  // ignore if version is same
                  if (value.Equals(LanguageContext.cultureInfo) && this.Dictionary != null)
                  {
                     // The early return needs both the same culture and a loaded dictionary, so
                     // setting the same culture while Dictionary is null loads it again.
                     LanguageContext.Logger.WarnFormat("Язык {0} уже установлен", value);
                     // Already set...
                     return;
                  }

                  try
                  {
                     // The static culture is switched before loading because LoadCurrentDictionary
                     // reads it back through Culture.
                     LanguageContext.Logger.WarnFormat("Загрузка словаря для языка {0}", value);

                     // jump to new culture info
                     LanguageContext.cultureInfo = value;

                     // try to load new dictionary settings
                     this.LoadCurrentDictionary();
                  }
                  catch (Exception ex)
                  {
                      // A failed load is logged, and the language from UI settings is then applied
                      // through ChangeLanguageToDefault.
                      LanguageContext.Logger.Error(ex.Message);
                      LanguageContext.Logger.WarnFormat("Установка языка поумолчанию... {0}", this.Setting.UISettings.Language);
                      this.ChangeLanguageToDefault();
                  }
              }
        }
        
        /// <summary>
        /// Gets or sets Lastly loaded or null.
        /// </summary>
        internal LanguageDictionary Dictionary
        {
            get
            {
                return LanguageContext.dictionary;
            }

            set
            {
                // Notifies only when a different dictionary object is assigned, and uses
                // BindablePath, so bindings on Culture re-evaluate when the text source changes.
                if (value != LanguageContext.dictionary)
                {
                    LanguageContext.dictionary = value;
                    this.OnPropertyChanged(this.BindablePath);
                }
            }
        }

        /// <summary>
        /// Gets Gets all culture names registered and available.
        /// </summary>
        public CultureInfo[] RegisteredCultures
        {
            // return array to exclude
            get { return LanguageContext.RegisteredDictionaries.Keys.ToArray(); }
        }

        // language data
        private static CultureInfo cultureInfo;
        /// <summary>
        /// Shared by every instance; the properties above set them lazily or on a language change.
        /// </summary>
        private static LanguageDictionary dictionary;
        private static Settings setting;
        private static SettingsManager settingsManager;

        #endregion

        #region Public Methods
        /// <summary>
        /// Search for the specified UID in the dictionary.
        /// </summary>
        /// <param name="uid">
        /// UID of the Translatable data to locate.
        /// </param>
        /// <returns>
        /// True if the UID exists, otherwise false.
        /// </returns>
        public bool HasUid(int uid)
        {
            var dict = this.Dictionary;
            // False when no dictionary is active or it holds no data yet.
            return dict != null && dict.Data != null && dict.Data.ContainsKey(uid);
        }
        /// <summary>
        /// Clear all the caches.
        /// </summary>
        public void ClearCache()
        {
            // Empties the loaded data of every registered dictionary but keeps the registrations,
            // so the active dictionary has no data until it is loaded again.
            foreach (var dictionary in LanguageContext.RegisteredDictionaries.Values)
            {
                if (dictionary != null)
                {
                    dictionary.Clear();
                }
            }
        }

        /// <summary>
        /// Force the LanguageDictionary to completely flush current data and reload with a database trip.
        /// </summary>
        /// <exception cref="NullReferenceException">
        /// When no dictionaries have been defined for a given LanguageContext.
        /// </exception>
        public void Reload()
        {
            // throws NullReferenceException if not defined (this is intentional)
            this.Dictionary.Reload();
        }

        /// <summary>
        /// Translate the supplied string as a UID if possible, return null otherwise.
        /// </summary>
        /// <param name="uid">
        /// UID of the Data being translated.   
        /// </param>
        /// <returns>
        /// The translated string or null if the input is not a number.
        /// </returns>
        public string Translate(string uid)
        {
            int id;
            // Non-numeric input returns null without touching any dictionary: "abc" gives null,
            // while "42" is translated as UID 42.
            if (!Int32.TryParse(uid, out id))
            {
                return null;
            }

            return this.Translate(id);
        }

        /// <summary>
        /// Translate the supplied UID to its text in the current language.
        /// </summary>
        /// <param name="uid">
        /// UID of the Data being translated.   
        /// </param>
        /// <returns>
        /// The translated data or the input string if no language present.
        /// </returns>
        public string Translate(int uid)
        {
            // pass current application language.
            return this.Translate(this.Dictionary, uid);
        }

        /// <summary>
        /// Translate the supplied UID to a specific language.
        /// </summary>
        /// <param name="uid">
        /// UID of the Translatable data to locate.
        /// </param>
        /// <param name="cultureName">
        /// The overriding culture name to use.
        /// </param>
        /// <returns>
        /// The translated string or the input string if the translation fails.
        /// </returns>
        public string Translate(int uid, string cultureName)
        {
            // get some other
            LanguageDictionary dictionary = GetDictionary(CultureInfo.GetCultureInfo(cultureName));
            // CultureInfo.GetCultureInfo throws for an unknown name. For a known but unregistered
            // culture, GetDictionary falls back to another registered dictionary, so the text may
            // come from a different language.
            return this.Translate(dictionary, uid);
        }

        /// <summary>
        /// Translate the supplied UID in the current localization in a specific property
        ///     to its corresponding text.
        /// </summary>
        /// <param name="uid">
        /// UID of the Translatable data to locate.
        /// </param>
        /// <param name="propertyName">
        /// The translations property name.
        /// </param>
        /// <param name="defaultValue">
        /// The default value.
        /// </param>
        /// <returns>
        /// The translated string or the input string if the translation fails.
        /// </returns>
        public string Translate(int uid, string propertyName, string defaultValue)
        {
            // pass current application language.
            return this.Translate(this.Dictionary, uid, propertyName, defaultValue);
        }

        /// <summary>
        /// Translate internal opration.
        /// </summary>
        /// <param name="dict">
        /// The localization dictionary object.
        /// </param>
        /// <param name="uid">
        /// UID of the Translatable data to locate.
        /// </param>
        /// <param name="propertyName">
        /// The translations property name.
        /// </param>
        /// <param name="defaultValue">
        /// The default value.
        /// </param>
        /// <returns>
        /// The translated string or the input string if the translation fails.
        /// </returns>
        private string Translate(LanguageDictionary dict, int uid, string propertyName = "Text", string defaultValue = null)
        {
            if (dict != null)
            {
                // The property name defaults to "Text", and the current service id lets the
                // dictionary prefer a service-specific entry over the global one.
                return dict.Translate(uid, propertyName, this.ClientServiceContext.CurrentServiceID, defaultValue);
            }

            // Without any dictionary the caller's default is returned, which is null for the
            // overloads that supply none.
            return defaultValue;
        }

        /// <summary>
        /// Пытается сменить язык.
        /// </summary>
        /// <param name="name">
        /// Имя языка.
        /// </param>
        /// <returns>
        /// The change language.
        /// </returns>
        public bool ChangeLanguage(string name)
        {
            // Returns true without reloading when the name matches the current culture. An unknown
            // culture name makes GetCultureInfo throw, which is logged and reported as false.
            try
            {
                // ignore if version is same
                if (this.Culture != null && this.Culture.Name == name)
                {
                    return true;
                }

                // try to set culture info
                this.Culture = CultureInfo.GetCultureInfo(name);
                return true;
            }
            catch (Exception ex)
            {
                LanguageContext.Logger.Error(ex.Message, ex);
                return false;
            }
        }
        /// <summary>
        /// Change current language to the one defined by settings.
        /// </summary>
        public void ChangeLanguageToDefault()
        {
            // If the configured language can't be applied, uk-UA is written into the settings,
            // saved and then applied; the result of that second attempt is not checked.
            if (!this.ChangeLanguage(this.Setting.UISettings.Language))
            {
                this.Setting.UISettings.Language = this.defaultLang;
                this.SettingsManager.Save();
                this.ChangeLanguage(this.Setting.UISettings.Language);
            }
        }

        /// <summary>
        /// Load current dictionary normally used as a full application reload.
        /// </summary>
        private void LoadCurrentDictionary()
        {
            // get current culture here otherwise it will raise PropertyChanged during
            // culture info set raising an exception due to culture mismatch to dictionary::CultureInfo 
            var ci = this.Culture;

            // get appropriate dictionary
            var dict = GetDictionary(ci);
            // GetDictionary returns null only when no dictionary is registered at all, because an
            // unregistered culture falls back to the first registered one.
            if (dict == null)
            {
                // this might be not reachable due to the checks prior
                LanguageContext.Logger.InfoFormat("Словарь языка {0} пуст", ci);
            }
            else
            {
                // set UI culture info
                Thread.CurrentThread.CurrentUICulture = ci;

                // The calling thread's UI culture has already been switched at this point. Loading
                // runs only for a dictionary not yet marked loaded, and Load itself returns 0
                // without a database trip when its Data is already filled.
                if (!dict.IsLoaded)
                {
                    // force load the dictionary
                    int loaded = dict.Load();

                    // Logs at debug level the count Load reported.
                    LanguageContext.Logger.DebugFormat("Загружено {0} текстов для языка {1}", loaded, ci);
                }
            }

            // set the new dictionary for current language.
            this.Dictionary = dict;
        }

        /// <summary>
        /// Register a new dictionary for the specific culture.
        /// </summary>
        /// <param name="culture">
        /// The culture dictionary
        /// </param>
        public void RegisterDictionary(CultureInfo culture)
        {
            // A new dictionary object is built on every call but kept only for a culture not yet
            // registered; a duplicate registration logs a warning and leaves the existing
            // dictionary in place.
            var dict = new LanguageDictionary(culture.Name);
            if (!LanguageContext.RegisteredDictionaries.ContainsKey(culture))
            {
                LanguageContext.RegisteredDictionaries.Add(culture, dict);
            }
            else
            {
                LanguageContext.Logger.WarnFormat("Cловарь {0} уже зарегистрирован!", culture);
            }
        }
        
        /// <summary>
        /// Unregister the dictionary translations for that specific culture.
        /// </summary>
        /// <param name="culture">
        /// The culture specific dictionary
        /// </param>
        public void UnregisterDictionary(CultureInfo culture)
        {
            // Removing an unregistered culture does nothing, and the static current Dictionary is
            // not touched, so an active dictionary stays in use after being unregistered.
            if (LanguageContext.RegisteredDictionaries.ContainsKey(culture))
            {
                LanguageContext.RegisteredDictionaries.Remove(culture);
            }
        }
        
        /// <summary>
        /// Trigger UI binding refresh.
        /// </summary>
        public void TriggerLanguageUpdate()
        {
            // Raises the same notification as a dictionary change, so bindings re-read their text
            // without anything being loaded.
            this.OnPropertyChanged(this.BindablePath);
        }
        
        /// <summary>
        /// Get LanguageDictionary specific to a CultureInfo.
        /// </summary>
        /// <param name="cultureInfo">
        /// CultureInfo attribute.
        /// </param>
        /// <returns>
        /// a LanguageDictionary or null if none exists.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// If the specified culture info is null
        /// </exception>
        public static LanguageDictionary GetDictionary(CultureInfo cultureInfo)
        {
            // check if not null
            if (cultureInfo == null)
            {
                throw new ArgumentNullException("cultureInfo");
            }

            // return if exists
            if (LanguageContext.RegisteredDictionaries.ContainsKey(cultureInfo))
            {
                // Exact match on the CultureInfo key.
                return LanguageContext.RegisteredDictionaries[cultureInfo];
            }

            // return any if exist
            if (LanguageContext.RegisteredDictionaries.Any())
            {
                // Any unregistered culture gets whichever dictionary the registry enumerates
                // first, so only an empty registry yields null.
                return LanguageContext.RegisteredDictionaries.First().Value;
            }

            // none exist
            return null;
        }

        #endregion

        #region PublicFunctions
       
       /// <summary>
       /// Загрузка правильного языка.
       /// </summary>
       public void LoadLanguage()
       {
           // if we have setting and language exist then try to load it by default
           if (!string.IsNullOrEmpty(this.Setting.UISettings.Language) && this.RegisteredCultures.ToList().Any(culture => culture.Name == this.Setting.UISettings.Language))
           {
               // try to set current language etc.
               this.ChangeLanguage(this.Setting.UISettings.Language);
           }
           else
           {
               // try to set default language
               this.Setting.UISettings.Language = this.defaultLang;
               // An empty or unregistered configured language is replaced by uk-UA, applied and
               // saved. For example, "en-US" configured with only "uk-UA" and "ru-RU" registered
               // results in uk-UA being stored.
               this.ChangeLanguage(this.Setting.UISettings.Language);
               

               // save settings
               this.SettingsManager.Save();
           }
       }

        #endregion

        #region INotifyPropertyChanged Members
       
        /// <summary>
        /// Триггер обновлениия языка.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        private void OnPropertyChanged(string name)
        {
            // No event is raised when nothing has subscribed.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Property changed event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public string BindablePath
        {
            // The notification carries this name, so bindings that depend on Culture refresh
            // whenever the dictionary is swapped or an update is triggered.
            get { return "Culture"; }
        }

        #endregion
    }
}
