/*
 * Registers the uk-UA, ru-RU and en-US cultures on the registered LanguageContext and then loads
 * the language, running on a pool thread.
 */
using System.Globalization;
using Interfaces;
using Interfaces.Language;
using Repositories.Language;
using Utilities;

namespace AppConfigurator.Loaders
{
    internal class LanguageLoader : ILoader
    {
        public void Load()
        {
            var langContext = (LanguageContext)DependencyManager.Resolve<ILanguageContext>();

            var lang = new[] { "uk-UA", "ru-RU", "en-US" };

            foreach (var item in lang)
                langContext.RegisterDictionary(CultureInfo.GetCultureInfo(item));

            langContext.LoadLanguage();
        }
    }
}
