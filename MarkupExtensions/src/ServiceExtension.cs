/*
 * Supplies an element property's value from the per-service settings store when the markup is
 * loaded. The constructor resolves the settings store and the service manager. ProvideValue then
 * looks the value up once, keyed by the current service's id, the target element's Name and a
 * property name. Later changes to the settings therefore do not reach the element.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using Interfaces;
using Interfaces.ClientService;
using Utilities;

namespace MarkupExtensions
{
    [ContentProperty("Parameters")]
    public class ServiceExtension : MarkupExtension
    {
        private readonly IServiceDictionary serviceDictionary;
        private readonly IClientServiceManager serviceManager;
        private object defaultValue;
        private string propertyName = string.Empty;

        public ServiceExtension()
        {
            serviceDictionary = DependencyManager.Resolve<IServiceDictionary>();
            serviceManager = DependencyManager.Resolve<IClientServiceManager>();
        }

        public ServiceExtension(object defaultValue)
            : this()
        {
            this.defaultValue = defaultValue;
        }

        public object Default
        {
            get { return defaultValue; }
            set { defaultValue = value; }
        }

        /// <summary>
        /// Overrides the property name used in the lookup key; when null or empty, the target
        /// dependency property's own name is used instead.
        /// </summary>
        public string PropertyName
        {
            get { return propertyName; }
            set { propertyName = value; }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var targetProvider = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            if (targetProvider == null)
            {
                return this;
            }

            var targetProperty = targetProvider.TargetProperty as DependencyProperty;
            var targetObject = targetProvider.TargetObject as DependencyObject;
            // Without a dependency property on a dependency object there is nothing to key the
            // lookup on, so the extension returns itself and no value is set.
            if (targetProperty == null || targetObject == null)
            {
                return this;
            }

            // Elements that are not FrameworkElements, or that have no Name, are looked up under
            // an empty element name.
            string targetObjectName = string.Empty;
            var fe = targetObject as FrameworkElement;
            if (fe != null)
            {
                targetObjectName = fe.Name;
            }

            if (serviceDictionary == null)
            {
                return string.Empty;
            }

            // The key is the current service id, the element name and the property name; Default
            // and the target property's type are handed over with it.
            return serviceDictionary.GetValue(
                serviceManager.CurrentItem.ServiceId,
                targetObjectName,
                string.IsNullOrEmpty(PropertyName) ? targetProperty.Name : PropertyName,
                defaultValue,
                targetProperty.PropertyType);
        }
    }
}
