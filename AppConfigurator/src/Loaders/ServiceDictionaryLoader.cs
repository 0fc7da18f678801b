/*
 * Loads the shared IServiceDictionary from the container, which registration binds to the
 * XmlServiceDictionary instance.
 */
using Interfaces;
using Interfaces.DB;
using Interfaces.ServiceGroup;
using Utilities;

namespace AppConfigurator.Loaders
{
    internal class ServiceDictionaryLoader : ILoader
    {
        public void Load()
        {
            DependencyManager.Resolve<IServiceDictionary>().Load();
        }
    }
}
