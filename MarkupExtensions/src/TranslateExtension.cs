/*
 * Produces a binding that shows the translated text for a numeric text id and refreshes it when
 * the language changes. ProvideValue captures the target element and property. BindDictionary then
 * binds to the language context's bindable path through a LanguageConverter that carries the id,
 * the target property name and a fallback text. Without Parameters the result is a single binding;
 * with them it is a multi-binding whose first child is the language binding and whose other
 * children feed format arguments. The language context and the settings store are resolved lazily
 * and cached in static fields shared by all instances.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Collections.ObjectModel;
using Interfaces;
using Interfaces.Language;
using Utilities;

namespace MarkupExtensions
{
    [ContentProperty("Parameters")]
    public class TranslateExtension : MarkupExtension
    {
        /// <summary>
        /// Attached property that lets an element carry the text id itself; it is read only when
        /// the extension's own Uid is null.
        /// </summary>
        public static readonly DependencyProperty UidProperty =
            DependencyProperty.Register("Uid", typeof (object), typeof (TranslateExtension));

        /// <summary>
        /// Static caches shared by every instance; each is resolved on first use, and resolved
        /// again for as long as the resolver keeps returning null.
        /// </summary>
        private static ILanguageContext languageContext;
        private static IServiceDictionary serviceDictionary;
        private DependencyProperty property;
        private DependencyObject target;
        private string defaultValue;
        private object uid;
        /// <summary>
        /// Bindings placed as markup content; each child's value becomes one format argument of the
        /// translated text, in collection order.
        /// </summary>
        private readonly Collection<BindingBase> parameters = new Collection<BindingBase>();

        public TranslateExtension()
        {
        }

        protected ILanguageContext LanguageContext
        {
            get { return languageContext ?? (languageContext = DependencyManager.Resolve<ILanguageContext>()); }
        }

        protected static IServiceDictionary ServiceDictionary
        {
            get { return serviceDictionary ?? (serviceDictionary = DependencyManager.Resolve<IServiceDictionary>()); }
        }

        public string Default
        {
            get { return defaultValue; }
            set { defaultValue = value; }
        }

        /// <summary>
        /// Passed to the converter as the single-binding parameter; only true makes it translate by
        /// id alone, without the property name and fallback text. It has no effect when Parameters
        /// is not empty.
        /// </summary>
        public bool? ProvideAnyValue { get; set; }

        /// <summary>
        /// Text used instead of the generated UID=&lt;id&gt; placeholder when no language context
        /// or settings store is available.
        /// </summary>
        public string DesignerDefault { get; set; }

        public object Uid
        {
            get { return uid; }
            set { uid = value; }
        }

        public Collection<BindingBase> Parameters
        {
            get { return parameters; }
        }

        public static object GetUid(DependencyObject obj)
        {
            return obj.GetValue(UidProperty);
        }

        public static void SetUid(DependencyObject obj, string value)
        {
            obj.SetValue(UidProperty, value);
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
            if (targetProperty == null || targetObject == null)
            {
                // When no dependency property on a dependency object is being set, the extension
                // returns itself and builds no binding.
                return this;
            }
            target = targetObject;
            property = targetProperty;

            return BindDictionary(serviceProvider);
        }

        private object BindDictionary(IServiceProvider serviceProvider)
        {
            object localUid = uid ?? GetUid(target);
            string propertyName = property.Name;

            if (LanguageContext == null)
            {
                return DefaultValue;
            }

            var binding = new Binding(LanguageContext.BindablePath)
            {
                Source = LanguageContext,
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };

            // When the settings store is available, Default is used even if it is null; otherwise
            // DesignerDefault is used, or for id 42 the text UID=42.
            string newDefaultValue = ServiceDictionary != null ? defaultValue : DesignerDefault ?? "UID=" + localUid;
            
            // A null id becomes 0 through Convert.ToInt32, and an id given as text, such as "42",
            // becomes 42.
            var converter = new LanguageConverter(Convert.ToInt32(localUid), propertyName, newDefaultValue);
            // With no parameters, a plain one-way binding converts the language context's value
            // directly.
            if (parameters.Count == 0)
            {
                binding.Converter = converter;
                binding.ConverterParameter = ProvideAnyValue;
                return binding.ProvideValue(serviceProvider);
            }

            var multiBinding = new MultiBinding
            {
                Mode = BindingMode.OneWay,
                Converter = converter,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            // The language binding must come first, because the converter treats the trailing
            // values as format arguments: two parameters give three values, and the last two fill
            // {0} and {1}.
            multiBinding.Bindings.Add(binding);
            foreach (BindingBase parameter in parameters)
            {
                multiBinding.Bindings.Add(parameter);
            }
            return multiBinding.ProvideValue(serviceProvider);
        }

        private object CurrentUid
        {
            get { return uid ?? GetUid(target); }
        }

        private string DefaultValue
        {
            get { return DesignerDefault ?? string.Format("UID={0}", CurrentUid); }
        }

        public override string ToString()
        {
            if (ServiceDictionary == null)
            {
                return string.Empty;
            }
            // Only the extension's own Uid is used here, not the attached property.
            return LanguageContext.Translate(Convert.ToInt32(uid));
        }
    }
}
