/*
 * Stores language texts and returns them for one language id as dictionaries nested three deep,
 * keyed by int, string and int.
 */
using System.Collections.Generic;
using Garvifen.Common.BusinessObjects;

namespace Interfaces.DB
{
    public interface IDBLanguageManager
    {
        void UpdateLanguages(List<ServicePageLangParam> languages);
        int GetLanguageId(string name);

        Dictionary<int, Dictionary<string, Dictionary<int, string>>> FillLanguageDictionary(int langId);
        		
        int LanguagesCount { get; }
    }
}
