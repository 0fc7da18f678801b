/*
 * Reads per-service configuration values from a map of service id to parameter arrays, which Load
 * or Reload fetch from the database service manager. A parameter is either simple, matched by
 * Name, or complex: a group whose StringValue is its name and whose InnerParameters hold its own
 * simple parameters. Every typed GetValue overload goes through GetXmlValue, which finds the
 * service, optionally the named group, then the parameter, and converts its string with the
 * TypeDescriptor converter for the requested type. SafeValue then casts the result to T, or gives
 * default(T) for null. Overloads without a service id use the client service manager's current
 * item, and failed lookups return the supplied default instead of throwing.
 */
namespace Repositories.Dictionary
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Interfaces;
    using Interfaces.ClientService;
    using Interfaces.ClientService.Data;
    using Interfaces.DB;
    using Utilities;
    using Utilities.ExtensionHelpers;
    
    /// <summary>
    /// Dictionary with values obtained from database and cached into dictionary.
    /// </summary>
    public class XmlDictionary : Repository, IServiceParametersProvider
    {
        /// <summary>
        /// Service database provider serving as default dependency.
        /// </summary>
        private IDBServiceManager serviceDataProvider;

        /// <summary>
        /// Client service manager.
        /// </summary>
        protected readonly IClientServiceManager ServiceManager;

        /// <summary>
        /// Enumerator of all data dictionaries.
        /// </summary>
        protected enum DictionaryName
        {
            ServiceDictionary,
            GroupDictionary,
            ThemsDictionary,
            Unknown
        }

        /// <summary>
        /// The current dictionary name to retrieve.
        /// </summary>
        protected DictionaryName Dictname = DictionaryName.Unknown;

        /// <summary>
        /// Default constructor.
        /// </summary>
        protected XmlDictionary()
        {
            // try to resolve necessary services.
            this.ServiceManager = DependencyManager.Resolve<IClientServiceManager>();
        }

        /// <summary>
        /// Gets the db data provider reference for service data.
        /// </summary>
        /// <returns>
        /// IDBServiceProvider.
        /// </returns>
        protected IDBServiceManager ServiceDataProvider
        {
            get
            {
                // Resolved on first use and then reused.
                return this.serviceDataProvider ?? (this.serviceDataProvider = DependencyManager.Resolve<IDBServiceManager>());
            }
        }

        /// <summary>
        /// Gets or sets the data dictionary with descendant.
        /// </summary>
        /// <value>The data.</value>
        public IDictionary<int, IServiceParameter[]> Data { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dictionaryName">Name of the dictionary.</param>
        protected XmlDictionary(DictionaryName dictionaryName)
            : this()
        {
            // Stores the name given by a derived class after the default constructor has resolved
            // the service manager.
            this.Dictname = dictionaryName;
        }

        /// <summary>
        /// Reloads this instance.
        /// </summary>
        public void Reload()
        {
            try
            {
                // Reading into a local first means a failing provider leaves the previous Data in
                // place.
                var bufData = this.ServiceDataProvider.ServiceDataDictionary;
                this.Data = bufData;
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown.
                XmlDictionary.Logger.Error("XmlDictionary Reload Error", ex);
            }
        }

        /// <summary>
        /// Loads this instance.
        /// </summary>
        public void Load()
        {
            // Unlike Reload, errors here reach the caller.
            this.Data = this.ServiceDataProvider.ServiceDataDictionary;
        }

        /// <summary>
        /// Простая очистка коллекции.
        /// </summary>
        public void Unload()
        {
            // Data must already be non-null, set by Load, Reload or the setter; otherwise this
            // throws NullReferenceException.
            this.Data.Clear();
        }

        #region Dictionary Selectors

        public int ServiceId
        {
            get
            {
                // Requires the client service manager to have a current item.
                return this.ServiceManager.CurrentItem.ServiceId;
            }
        }

        private T SafeValue<T>(object value)
        {
            // Null becomes default(T), such as false for bool or null for int?; a non-null value
            // is cast, which unboxes value types.
            return value != null ? (T)value : default(T);
        }

        #region Strings

        public T GetValue<T>(string property)
        {
            // Passing null as the default means a missing value comes back as default(T) through
            // SafeValue.
            var value = this.GetValue(this.ServiceManager.CurrentItem.ServiceId, string.Empty, property, null, typeof(T));
            return this.SafeValue<T>(value);
        }

        public T GetValue<T>(string property, T defaultValue)
        {
            var value = this.GetValue(this.ServiceManager.CurrentItem.ServiceId, string.Empty, property, defaultValue, typeof(T));
            return this.SafeValue<T>(value);
        }

        public T GetValue<T>(int serviceID, string property)
        {
            // The empty target name restricts the lookup to the service's top-level parameters.
            var value = this.GetValue(serviceID, string.Empty, property, null, typeof(T));
            return this.SafeValue<T>(value);
        }

        public T GetValue<T>(string targetName, string property)
        {
            // default(T) is boxed as the fallback, so a missing value gives the same result as the
            // null default in the first overload.
            var value = this.GetValue(this.ServiceManager.CurrentItem.ServiceId, targetName, property, default(T), typeof(T));
            return this.SafeValue<T>(value);
        }

        public T GetValue<T>(int serviceID, string targetName, string property)
        {
            var value = this.GetValue(serviceID, targetName, property, default(T), typeof(T));
            return this.SafeValue<T>(value);
        }

        public T GetValue<T>(string targetName, string propertyName, T defaultValue)
        {
            var value = this.GetValue(this.ServiceManager.CurrentItem.ServiceId, targetName, propertyName, defaultValue, typeof(T));
            return this.SafeValue<T>(value);
        }

        public T GetValue<T>(int serviceId, string targetName, string propertyName, T defaultValue)
        {
            // The only overload that takes both an explicit service id and an explicit default.
            var value = this.GetValue(serviceId, targetName, propertyName, defaultValue, typeof(T));
            return this.SafeValue<T>(value);
        }
        #endregion

        #endregion

        #region Methods
        
        /// <summary>
        /// Get value.
        /// </summary>
        public object GetValue(int serviceId, string targetName, string propertyName, object defaultValue, Type type)
        {
            // Untyped entry point; its result is null, the default or a converted value.
            return this.GetXmlValue(serviceId, targetName, propertyName, defaultValue, type);
        }
        #endregion

        #region Support members
        /// <summary>
        /// get xml value.
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <param name="targetName">Name of the target.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="type">The type.</param>
        /// <returns>object.</returns>
        private object GetXmlValue(int id, string targetName, string propertyName, object defaultValue, Type type)
        {
            // apped null exception and bypass it further
            try
            {
                // no data present in the dictionary
                if (this.Data == null || !this.Data.ContainsKey(id) || string.IsNullOrEmpty(propertyName))
                {
                    // Missing data, an unknown service id or an empty property name give the
                    // default directly.
                    return defaultValue;
                }

                // try to retrieve target value from the specific target name.
                var targetData = this.Data[id];
                if (!string.IsNullOrEmpty(targetName))
                {
                    // The group is the first complex parameter whose StringValue equals the target
                    // name.
                    var validGroup = targetData.FirstOrDefault(o => o.IsComplex && o.StringValue == targetName);

                    if (validGroup != null)
                    {
                        return this.GetPropertyValue(validGroup.InnerParameters, propertyName, defaultValue, type);
                    }
                }
                else
                {
                    // Without a target name, only top-level simple parameters are searched.
                    return this.GetPropertyValue(targetData, propertyName, defaultValue, type);
                }

                // A named group that doesn't exist gives the default; the top-level parameters are
                // not searched in that case.
                return defaultValue;
            }
            catch
            {
                // Any exception, including a string the converter can't parse, is swallowed and
                // turned into the default.
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets the property value from data collection.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="type">The type.</param>
        /// <returns>object.</returns>
        private object GetPropertyValue(IEnumerable<IServiceParameter> data, string propertyName, object defaultValue, Type type)
        {
            // if no data, return the defaultValue.
            var matchingTargetData = data.FirstOrDefault(o => !o.IsComplex && o.Name == propertyName);                
            // Only simple parameters count; a complex group with the same name is skipped.
            return matchingTargetData != null ? ConvertToType(matchingTargetData.StringValue, defaultValue, type) : defaultValue;
        }

        /// <summary>
        /// Converts to type.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="type">The type.</param>
        /// <returns>object.</returns>
        private object ConvertToType(object obj, object defaultValue, Type type)
        {
            if (obj != null)
            {
                // A value already of the requested type is returned unchanged; otherwise the
                // type's converter parses it. For example, "5" requested as int? goes through the
                // nullable converter to a boxed 5, and "true" requested as bool gives true.
                return type == obj.GetType() ? obj : TypeDescriptor.GetConverter(type).ConvertFrom(obj);
            }

            // A parameter without a value gives the default.
            return defaultValue;
        }

        #endregion
    }
}
