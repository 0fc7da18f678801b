/*
 * Reads and writes kiosk properties as string key and value pairs, addressed by raw name or by
 * KioskPropertyKeys. It also holds map data and the kiosk collector.
 */
using System.Collections.Generic;
using Interfaces.DB.Enums;
using Garvifen.Common.BusinessObjects.Map;

namespace Interfaces.DB
{
    public interface IDBKioskData
    {
        int KioskPropertiesCount { get; }

        bool CanBeEncashedWithoutCassette { get; }

        KioskMap MapData { get; }

        string GetKioskProperty(string name);
        string GetKioskProperty(KioskPropertyKeys prop);
        /// <summary>
        /// The single-key update reports its result as a bool, while the dictionary overload
        /// returns nothing.
        /// </summary>
        bool UpdateKioskProperty(string key, string value);
        void UpdateKioskProperties(IDictionary<string, string> properties);

        void SetMapData(byte[] data);

        Collector GetKioskCollector();

        bool HasKey(string key);
    }
}
