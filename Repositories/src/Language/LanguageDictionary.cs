/*
 * Holds the translations of one culture, loaded from the database language manager as a
 * three-level map: UID, then property name, then service id, then text. Load asks the manager for
 * the language id that matches the culture's English name without its region part, and fills Data
 * in one call. Clear drops the data and Reload forces a fresh load. Translate walks the map,
 * falling back from some property names to "Text" and from a specific service id to the global id
 * 0. When nothing matches it returns the caller's default, or "UID = n" if none was given.
 */
namespace Repositories.Language
{
    using System.Collections.Generic;
    using System.Globalization;

    using Interfaces.DB;

    using Utilities;
    using Utilities.ExtensionHelpers;
    
    /// <summary>
    /// A dictionary with translations.
    /// </summary>
    internal class LanguageDictionary
    {
        // database provider reference.
        private IDBLanguageManager languageDataProvider;

        // Culture infor reference.
        private CultureInfo culture;
        /// <summary>
        /// Initializes a new instance of the <see cref="LanguageDictionary"/> class.
        /// </summary>
        /// <param name="cultureName">
        /// The a text culture name. 
        /// </param>
        public LanguageDictionary(string cultureName)
        {
            // Only the name is stored; the CultureInfo is created on first use.
            this.CultureName = cultureName;
        }

        /// <summary>
        /// Gets or sets Storage container of language data.
        /// </summary>
        public Dictionary<int, Dictionary<string, Dictionary<int, string>>> Data { get; set; }

        /// <summary>
        /// Gets the database provider.
        /// </summary>
        protected IDBLanguageManager LanguageDataProvider
        {
            get
            {
                // Resolved on first use and then reused.
                return this.languageDataProvider ?? (this.languageDataProvider = DependencyManager.Resolve<IDBLanguageManager>());
            }
        }

        /// <summary>
        /// Gets CultureName of this Dictionary.
        /// </summary>
        public string CultureName { get; private set; }

        /// <summary>
        /// Converts the cultureName value to a CultureInfo object.
        /// </summary>
        /// <remarks>
        /// This object is resolved just once and after that it's cached to the cultureInfo 
        /// inner property value.
        /// </remarks>
        public CultureInfo CultureInfo
        {
            get
            {
                // GetCultureInfo throws for an unrecognised name, and that happens on first access
                // rather than at construction.
                return this.culture ?? (this.culture = CultureInfo.GetCultureInfo(this.CultureName));
            }
        }

        /// <summary>
        /// Get the english culture name for a given dictionary.
        /// </summary>
        public string EnglishCultureName
        {
            get
            {
                CultureInfo info = this.CultureInfo;
                int idx = info.EnglishName.IndexOf('(');
                // Cuts the name before the opening parenthesis and drops the character just before
                // it. For example, "Ukrainian (Ukraine)" has '(' at index 10 and yields
                // "Ukrainian"; a name with no parenthesis is returned whole.
                return idx > 0 ? info.EnglishName.Substring(0, idx - 1) : info.EnglishName;
            }
        }

        /// <summary>
        /// Forcibly reload the entire dictionary.
        /// </summary>
        public void Reload()
        {
            // Load everything, forcibly overwriting any existing definitions.
            this.Load(true);
        }

        /// <summary>
        /// Clear all saved data.
        /// </summary>
        public void Clear()
        {
            // set is loaded flag to false
            this.IsLoaded = false;

            // simple clear data 
            if (this.Data != null)
            {
                // Clearing before dropping the reference also empties the map for any caller still
                // holding it.
                this.Data.Clear();
            }

            // erase data.
            this.Data = null;
        }

        /// <summary>
        /// Gets or sets a value indicating whether Данные загружены.
        /// </summary>
        public bool IsLoaded { get; set; }

        /// <summary>
        /// Force a load of all available data from the database.
        /// </summary>
        /// <param name="force">
        /// The force reload all over again setting.
        /// </param>
        /// <returns>
        /// Counter of translation loaded.
        /// </returns>
        public int Load(bool force = false)
        {
            // verify that load should occur.
            if (this.Data != null && !force)
            {
                // Returns 0 without a database trip whenever Data is present and force is false,
                // even if that data is empty.
                return 0;
            }

            // get the language id for given culture name.
            var localizationId = this.LanguageDataProvider.GetLanguageId(this.EnglishCultureName);

            // get required data in a shape of 3-nested dictionaries:
            // 1st UID
            // 2nd Property name
            // 3rd Service id
            this.Data = this.LanguageDataProvider.FillLanguageDictionary(localizationId);

            // calc real count of items loaded
            int itemsLoaded = this.Data.SafeCount();

            // set is loaded flag if not empty result
            this.IsLoaded = itemsLoaded > 0;
            // IsLoaded becomes true only when SafeCount reports more than zero. An empty load
            // therefore leaves IsLoaded false while Data is non-null, and a later Load without
            // force still returns 0.
            return itemsLoaded;
        }
        /// <summary>
        /// Translate data to a specific language.
        /// </summary>
        /// <param name="uid">
        /// UID of the Translatable data to locate.
        /// </param>
        /// <param name="propertyName">
        /// The translations property name.
        /// </param>
        /// <param name="serviceId">
        /// The translations service id.
        /// </param>
        /// <param name="defaultValue">
        /// The translations default value.
        /// </param>
        /// <returns>
        /// The translated string or the input string if the translation fails.
        /// </returns>
        public string Translate(int uid, string propertyName, int serviceId, string defaultValue)
        {
            // set default value request if null supplied.
            defaultValue = defaultValue ?? string.Format("UID = {0}", uid);

            // no data present in the dictionary
            if (this.Data == null)
            {
                // Also reached after Clear or before the first Load.
                return defaultValue;
            }

            // if the propertyName or uid is empty or bogus, just return the defaultValue
            if (string.IsNullOrEmpty(propertyName) || !this.Data.ContainsKey(uid))
            {
                // An empty property name, or a UID with no entries, gives the default.
                return defaultValue;
            }

            Dictionary<string, Dictionary<int, string>> propertyTranslation = this.Data[uid];

            // if the propertyName doesn't exist as an entry, try to look for a few default cases
            if (!propertyTranslation.ContainsKey(propertyName))
            {
                // Content, BindableText, FormattedText and CueText fall back to the "Text" entry
                // of the same UID, and Tag does so only when the UID has exactly one property. The
                // recursive call ends there because "Text" is not one of these aliases.
                if (propertyName.Equals("Content")
                    || propertyName.Equals("BindableText")
                    || propertyName.Equals("FormattedText")
                    || propertyName.Equals("CueText")
                    || (propertyName == "Tag" && propertyTranslation.Count == 1))
                {
                    return this.Translate(uid, "Text", serviceId, defaultValue);
                }

                // Any other missing property gives the default.
                return defaultValue;
            }

            // we should have a viable string now
            var brandTranslation = propertyTranslation[propertyName];

            string translation;
            // With entries {0: "A", 12: "B"}, service 12 gets "B" and service 7 gets "A"; with
            // only {12: "B"}, service 7 gets the default.
            if (brandTranslation.ContainsKey(serviceId))
            {
                translation = brandTranslation[serviceId];
            }
            else if (brandTranslation.ContainsKey(0))
            {
                // 0 is global service id used for default values.
                translation = brandTranslation[0];
            }
            else
            {
                // hmm, bad, no t9N defined at all.
                return defaultValue;
            }
            
            // return translated string (or process later)
            return translation; 
        }
    }
}
