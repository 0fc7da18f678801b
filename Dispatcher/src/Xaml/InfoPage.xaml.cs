/*
 * Shows the terminal information popup: a user agreement read once from kiosk properties as XAML
 * and cached in a static TextBlock, plus a header with the terminal number. The static IsOpen flag
 * allows one live popup at a time. The constructor sets the flag, and WindowClosing clears it and
 * detaches the shared TextBlock so the next popup can host it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using Dispatcher.Context;
using Dispatcher.Controls.Containers;

using Interfaces.UI;

using Garvifen.Common.BusinessObjects;
using Garvifen.Terminal.Modules;

using Utilities;

namespace Dispatcher.Xaml
{
	public partial class InfoPage : PopupBox, ICloseNotifiable
	{

		#region BindablePropertis

		public static bool IsOpen { get; set; }
		static InfoPage()
		{
			// Runs once per process, on first use of InfoPage, so the agreement is parsed only
			// once.
			CacheUserAgreement();
		}

		#endregion

		#region CacheUserAgreement

		private static void CacheUserAgreement()
		{
			try
			{
				var serializedContent = DBContext.KioskData.GetKioskProperty(Interfaces.DB.Enums.KioskPropertyKeys.AgreementText);
				
				if (string.IsNullOrEmpty(serializedContent))
					return;

				// The root element must be a TextBlock. Any other root or malformed XAML throws,
				// is logged below and leaves userAgreement null, so no agreement is shown.
				var textTemplate = (TextBlock)XamlReader.Parse(serializedContent);

				textTemplate.TextAlignment = TextAlignment.Justify;
				textTemplate.TextWrapping = TextWrapping.WrapWithOverflow;

				userAgreement = textTemplate;
			}
			catch (Exception _error)
			{
				Logger.Error("Ошибка загрузки соглашения", _error);
			}
		}

		private static TextBlock userAgreement;

		#endregion

		#region Конструктор и методы
	
		/// <summary>
		///     Инициализирует новый экземпляр класса <see cref="InfoPage" />.
		/// </summary>
		public InfoPage()
		{
			if (IsOpen)
				return;

			IsOpen = true; 

			InitializeComponent();

			ShowUserAgreement();	
		}

		/// <summary>
		/// The agreement is skipped when nothing was cached. With Info translated as "Info", the
		/// label as "terminal" and TerminalID 7, the header reads "Info (terminal №7)".
		/// </summary>
		private void ShowUserAgreement()
		{
			try
			{
				if (userAgreement != null)
				{
					userAgreement.Style = TryFindResource("TerminalOfferTextStyle") as Style;

					if (InfoViewer.Content == null)
						InfoViewer.Content = null;

					InfoViewer.Content = userAgreement;
				}

				// Отобразить сообщения
				Header.Text = string.Format(
					"{0} ({1} №{2})",
					ModuleContext.LanguageContext.Translate((int)Interfaces.DB.Enums.LanguageKeys.Info),
				    ModuleContext.LanguageContext.Translate((int)Interfaces.DB.Enums.LanguageKeys.TerminalNumberLabel),
					Certificates.TerminalID);
			}
			catch (Exception _error)
			{
				Logger.Error(_error.Message);
			}
		}

		#endregion

		#region Реализация интерфейса ICloseNotifiable

		/// <summary>
		/// Вызывается при закрытии окна
		/// </summary>
		public override void WindowClosing()
		{
			// Every InfoPage shares one cached TextBlock, and WPF lets an element have only one
			// parent, so it must leave this viewer before another popup sets it as content.
			// An instance built while another popup was open never loaded its content and
			// does not own the flag.
			if (InfoViewer == null)
				return;

			InfoViewer.Content = null;
			IsOpen = false;
		}

		#endregion
	}
}
