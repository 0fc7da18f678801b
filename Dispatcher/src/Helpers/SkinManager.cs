/*
 * Knows the kiosk's skins and which one is active: UISettings.Skin names it, read anew on every
 * call so a skin chosen in the service menu applies at the next start page. Each skin has its own
 * start page; with no skin or an unknown one the services page is the start page.
 */
using System.Collections.Generic;
using System.Linq;
using Dispatcher.Context;

namespace Dispatcher.Helpers
{
    public class SkinManager
    {
        public class Skin
        {
            public Skin(string name, string startPage)
            {
                Name = name;
                StartPage = startPage;
            }

            public string Name { get; private set; }

            /// <summary>
            ///     Имя стартовой страницы скина (путь относительно Component/Xaml)
            /// </summary>
            public string StartPage { get; private set; }
        }

        private static readonly Skin DefaultSkin = new Skin("Default", UIDispatcher.ServicesPage);

        /// <summary>
        ///     Скины терминала
        /// </summary>
        public IList<Skin> Skins { get; } = new List<Skin>
        {
            DefaultSkin,
            new Skin("Bratavex", "Bratavex/BratavexStart"),
            new Skin("Dorreto", "Dorreto/DorretoStart"),
            new Skin("Minevik", "Minevik/MinevikStart"),
            new Skin("Torvito", "Torvito/Start")
        };

        /// <summary>
        ///     Активный скин
        /// </summary>
        public Skin ActiveSkin
        {
            get
            {
                var name = ModuleContext.Settings.UISettings.Skin;
                return Skins.FirstOrDefault(o => o.Name == name) ?? DefaultSkin;
            }
        }
    }
}
