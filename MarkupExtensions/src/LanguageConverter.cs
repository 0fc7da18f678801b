/*
 * Turns the current language into displayed text for one text id. It works either as a
 * single-value converter or as a multi-value converter that also fills format placeholders from
 * extra bound values. Every conversion asks the language context for the text, and when the UI
 * settings enable ShowUIDs the id is prepended, as in "(42) Save". The settings section and the
 * language context are resolved on first use and cached statically for all converters.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Interfaces.Language;
using Utilities;

namespace MarkupExtensions
{
	internal class LanguageConverter : IValueConverter, IMultiValueConverter
	{
		private int uid;
		/// <summary>
		/// Starts true; it becomes false the first time the multi-value path reads the id from the
		/// bound values.
		/// </summary>
		private bool isStaticUid;
		private readonly string propertyName;
		private readonly string defaultValue;
		private static SettingsConfig.Sections.UISettings uiSettings;
		private static ILanguageContext languageContext;

		public LanguageConverter(int uid, string propertyName, string defaultValue)
		{
			this.uid = uid;
			this.propertyName = propertyName;
			this.defaultValue = defaultValue;
			isStaticUid = true;
		}

		public SettingsConfig.Sections.UISettings UISettings
		{
			get { return uiSettings ?? (uiSettings = DependencyManager.Resolve<SettingsConfig.Settings>().UISettings); }
		}

		protected ILanguageContext LanguageContext
		{
			get { return languageContext ?? (languageContext = DependencyManager.Resolve<ILanguageContext>()); }
		}

		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Any exception during the lookup or while reading the settings yields the fallback
			// text instead.
			try
			{
				ILanguageContext languageContext = LanguageContext;
				string text = Equals(parameter, true) ? languageContext.Translate(uid) : languageContext.Translate(uid, propertyName, defaultValue);
				return UISettings.ShowUIDs
					? string.Format("({0}) {1}", uid, text)
					: text;
			}
			catch (Exception)
			{
				return defaultValue;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Binding.DoNothing;
		}

		#endregion

		#region IMultiValueConverter Members

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Counts the trailing values used as format arguments: every value after the first, or
			// every value after the first two once the id comes from a binding.
			int index = isStaticUid
				? values.Length - 1
				: values.Length - 2;

			// An id of -1 means the id is the second bound value. It is read once and then kept,
			// and that value is left out of the format arguments, so three values give one
			// argument, values[2].
			if (uid == -1)
			{
				if (values[1] == null)
				{
					throw new ArgumentException("Uid должен быть первым элементом Binding, и не должен быть равен null");
				}
				isStaticUid = false;
				uid = System.Convert.ToInt32(values[1]);
				index--;
			}

			if (LanguageContext == null)
			{
				return string.Format("UID = {0}", uid);
			}

			object translate = LanguageContext.Translate(uid, propertyName, defaultValue);

			// With no format arguments, the text is returned without formatting.
			if (translate != null && index != 0)
			{
				var dynamicParameters = new object[index];
				Array.Copy(values, values.Length - index, dynamicParameters, 0, dynamicParameters.Length);
				translate = string.Format(translate.ToString(), dynamicParameters);
			}

			return UISettings.ShowUIDs
				? string.Format("({0}) {1}", uid, translate)
				: translate;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			return new object[0];
		}

		#endregion
	}
}
