/*
 * Holds one setting from an older XML file as a name, section and text value, which is the unit
 * that migration lookups match on.
 */
using System;
using System.Xml.Linq;

namespace SettingsConfig
{
    internal class SettingsMigrateDataItem
    {
        /// <summary>
        /// In the flat layout, &lt;GlobalSettings name="Skin"&gt;x&lt;/GlobalSettings&gt; gives
        /// name Skin, section GlobalSettings and value x. A missing name attribute gives an empty
        /// name.
        /// </summary>
        public SettingsMigrateDataItem(XElement el)
        {
            var attributeName = el.Attribute(XName.Get("name"));

            Name = attributeName != null ? attributeName.Value : String.Empty;
            Section = el.Name.LocalName;
            Value = el.Value;
        }

        public SettingsMigrateDataItem(XElement el, string section)
        {
            Name = el.Name.LocalName;
            Section = section;
            Value = el.Value;
        }

        public string Name { get; set; }
        public string Section { get; set; }
        public string Value { get; set; }

        public override string ToString()
        {
            return String.Format("{0} ({1}) => {2}", Name, Section, Value);
        }
    }
}
