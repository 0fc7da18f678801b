/*
 * The resources embedded in the assembly: DefaultGprs is the text of DefaultGprs.xml, the default
 * modem profiles in the gprs.config layout.
 */
using System.IO;

namespace SettingsConfig.Properties
{
    internal class Resources
    {
        internal static string DefaultGprs
        {
            get
            {
                using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("SettingsConfig.Properties.DefaultGprs.xml"))
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
