/*
 * User interface section of the kiosk settings: language, skin, pointer and window options, the
 * monitor positions and how many services one basket may hold.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SettingsConfig.Sections
{
    [Serializable]
    public class UISettings
    {
        /// <summary>
        /// Culture name of the interface language, such as uk-UA.
        /// </summary>
        public string Language { get; set; } = "uk-UA";
        public string Skin { get; set; }
        public bool ShowMousePointer { get; set; }
        public bool Topmost { get; set; }
        public bool AdvertisementPlayerEnabled { get; set; }
        public bool ShowUIDs { get; set; }
        public bool OnlyOneMonitor { get; set; }
        public int MaxServicesAmount { get; set; } = 5;
        public Position MainMonitorPosition { get; set; } = Position.Top;
        public Position SecondMonitorPosition { get; set; } = Position.Bottom;

        /// <summary>
        /// Where the second monitor goes when the main one takes its position. It is fixed, so it
        /// is not stored in the file.
        /// </summary>
        [XmlIgnore]
        public List<TransitionTableRow> TransitionTable { get; } = new List<TransitionTableRow>
            {
                new TransitionTableRow { CurrentPosition = Position.Top, TransitionPosition = Position.Bottom },
                new TransitionTableRow { CurrentPosition = Position.Bottom, TransitionPosition = Position.Top }
            };
    }
}
