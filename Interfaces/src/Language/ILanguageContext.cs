/*
 * Translation service for the UI: looks up strings by integer or string uid, in the current
 * culture or a named one, switches, resets and reloads the active language, and registers
 * dictionaries per culture. It inherits INotifyPropertyChanged so bindings can observe it.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Interfaces.Language
{
    public interface ILanguageContext : INotifyPropertyChanged
    {
        string Translate(int uid);
		string Translate(int uid, string cultureName);
        string Translate(string uid);
        /// <summary>
        /// Overload that also takes a property name and a fallback string.
        /// </summary>
        string Translate(int uid, string propertyName, string defaultValue);
        bool ChangeLanguage(string name);
        void ChangeLanguageToDefault();
        CultureInfo Culture { get; set; }
        void TriggerLanguageUpdate();
        void Reload();
        void ClearCache();
        void RegisterDictionary(CultureInfo culture);
        void UnregisterDictionary(CultureInfo culture);
        String BindablePath { get; }
        bool HasUid(int uid);
        CultureInfo[] RegisteredCultures { get; }    
    }
}
