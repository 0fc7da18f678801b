/*
 * Registers the terminal anew: the server issues a certificate for the kiosk id entered here (the
 * request names the service-menu user, the certificate it replaces and the hardware serials). The
 * certificate goes into the store, the database is keyed with it and the program restarts.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Helpers;
using Garvifen.Common.BusinessObjects.Certificates;
using Garvifen.Terminal.Modules;
using Interfaces;
using Interfaces.DB;
using Interfaces.Event;
using Interfaces.Exceptions;
using Utilities;

namespace Dispatcher.ServiceMenu
{
	public partial class ServiceMenuNewCertificate : ServiceMenuPage
	{
		public ServiceMenuNewCertificate()
		{
			InitializeComponent();
			var terminalId = Certificates.TerminalID;
			if (terminalId > 0)
				KioskId.Text = terminalId.ToString(CultureInfo.InvariantCulture);
		}

		private void ButtonRequestClick(object sender, RoutedEventArgs e)
		{
			int kioskId;
			if (!int.TryParse(KioskId.Text, out kioskId) || kioskId <= 0)
			{
				Status.Text = "Вкажіть номер терміналу";
				return;
			}

			var userId = ServiceMenuContext.Instance.UserID;
			ButtonRequest.IsEnabled = false;
			Status.Text = "Запит сертифіката...";
			ThreadPool.QueueUserWorkItem(state =>
			{
				var result = Register(kioskId, userId);
				Dispatcher.BeginInvoke(new Action(() =>
				{
					Status.Text = result;
					ButtonRequest.IsEnabled = true;
				}));
			});
		}

		/// <summary>
		/// Returns the text to show; after a successful registration the program restarts.
		/// </summary>
		private static string Register(int kioskId, int userId)
		{
			try
			{
				var current = Certificates.Current;
				var cashValidator = ModuleContext.CashValidator;
				var args = new CertificateGenerationArgs
				{
					KioskID = kioskId,
					UserID = userId,
					CertificateSerial = current != null ? current.SerialNumber : null,
					WindowsSerial = Win32Helper.WindowsProductKey,
					HddSerialNumber = (WmiQuery.GetHddSerialNumber ?? string.Empty).Trim(),
					BillAcceptorSerialNumber = (cashValidator != null ? cashValidator.SerialNumber ?? string.Empty : string.Empty).Trim()
				};

				byte[] data;
				using (var client = ModuleContext.ConnectionManager.UpdatesService)
				{
					data = client.GenerateCertificate(args);
				}
				if (data == null)
					return "Сервер не видав сертифікат";

				var certificate = Certificates.ImportFromPFX(data, kioskId.ToString(CultureInfo.InvariantCulture));
				DBContext.EventManager.AddToEventLog(EventSource.Security, EventCode.SoftwareCertificate,
					string.Format("Пользователь: userId = {0}.{1}", userId, current == null ? string.Empty : " Предыдущий серийный номер сертификата: " + current.SerialNumber));
				Logger.Info("Терминал зарегистрирован с новым сертификатом");

				var dbManager = DependencyManager.Resolve<IDBManager>();
				try
				{
					dbManager.ChangePassword(certificate);
					DBContext.EventManager.AddToEventLog(EventSource.DataBase, EventCode.DataBaseChangePassword, null);
				}
				catch (SqliteCryptoExeption cryptoException)
				{
					Logger.Error(cryptoException.Message, cryptoException);
					DBContext.EventManager.AddToEventLog(EventSource.DataBase, EventCode.DataBaseCracking, "БД будет пересоздана.");
					dbManager.Recreate(false);
				}

				DispatcherController.ShutdownDispatcher(ExitReason.Restart);
				return "Сертифікат встановлено, програма перезапускається";
			}
			catch (Exception ex)
			{
				Logger.Error("Ошибка получения сертификата", ex);
				return ex.Message;
			}
		}

		private void ButtonReturnClick(object sender, RoutedEventArgs e)
		{
			UIDispatcher.ScreenContent = new ServiceMenuCertificate();
		}

		private void ButtonExitClick(object sender, RoutedEventArgs e)
		{
			TimerTimeout();
		}
	}
}
