/*
 * Login to the service menu. The login and password are checked through the IAuthorizer, which
 * counts failed attempts and locks the login after too many: a user of the kiosk's users table
 * (password kept as an MD5 hash) or, with the kiosk's service password, the system user. A
 * successful login fills ServiceMenuContext and opens the service menu.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Inputs;
using Dispatcher.Helpers;
using Interfaces.Authorizer;
using Interfaces.DB.Enums;
using Interfaces.UI.Interfaces;
using Utilities;

namespace Dispatcher.ServiceMenu
{
	public partial class ServiceMenuAuthorization : ServiceMenuPage
	{
		private IAuthorizer authorizer;

		public ServiceMenuAuthorization()
		{
			InitializeComponent();
			// The page's own keyboard types into the input pressed, in place of the main window's.
			AddHandler(ExtTextBox.InputStartedEvent, new RoutedEventHandler(InputStarted));
			KeyBoard.AttachedControl = LoginBox;
		}

		public IAuthorizer Authorizer
		{
			get { return authorizer ?? (authorizer = DependencyManager.Resolve<IAuthorizer>()); }
		}

		/// <summary>
		/// Текст о блокировке входа
		/// </summary>
		public string BlockedText
		{
			get { return string.Format("Вхід до сервісного меню заблоковано до {0:dd.MM.yyyy HH:mm}", Authorizer.BlockedTo); }
		}

		private void InputStarted(object sender, RoutedEventArgs e)
		{
			KeyBoard.AttachedControl = e.OriginalSource as IBaseInput;
			e.Handled = true;
		}

		private void LoginClick(object sender, RoutedEventArgs e)
		{
			var login = LoginBox.Text;
			var password = PasswordBox.UnmaskedText;
			if (Authorizer.Login(() => SignIn(login, password)))
			{
				Logger.InfoFormat("Вход в сервисное меню: {0}", login);
				UIDispatcher.LoadPage(new ServiceMenuBase());
				return;
			}

			Logger.InfoFormat("Неудачная попытка входа в сервисное меню: {0}", login);
			PasswordBox.ClearAll();
			if (Authorizer.IsLoginLocked())
				UIDispatcher.ShowMessage("UnavaibleMessage", BlockedText, 10);
			else
				ErrorText.Text = "Невірний логін або пароль";
		}

		private void ExitClick(object sender, RoutedEventArgs e)
		{
			TimerTimeout();
		}

		/// <summary>
		/// Checks the credentials and, when they fit, puts the user into ServiceMenuContext.
		/// </summary>
		private static bool SignIn(string login, string password)
		{
			string hash;
			using (var md5 = MD5.Create())
			{
				hash = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(password ?? string.Empty)).Select(b => b.ToString("X2")));
			}

			var context = ServiceMenuContext.Instance;
			var user = DBContext.UserManager.GetUser(login, hash);
			if (user != null)
			{
				context.IsSystemUser = false;
				context.UserID = user.UserID;
				context.UserName = user.UserName;
				context.UserLogin = user.UserLogin;
				context.UserEmail = user.UserMail;
				context.UserGroupProfileId = user.UserGroupProfileId;
				context.IsOnlySurvey = DBContext.UserManager.IsOnlySurvey(user.UserGroupProfileId);
				return true;
			}

			var servicePassword = DBContext.KioskData.GetKioskProperty(KioskPropertyKeys.ServicePassword);
			if (string.IsNullOrEmpty(servicePassword) || !string.Equals(servicePassword, hash, StringComparison.OrdinalIgnoreCase))
				return false;

			context.Clear();
			context.IsSystemUser = true;
			context.UserLogin = login;
			context.UserName = login;
			return true;
		}
	}
}
