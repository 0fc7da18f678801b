/*
 * The kiosk program. On start it configures logging from the program's config file, registers and
 * initializes the modules with its UI manager, starts the link checks of the network, schedules
 * the system tasks and its own restart, and shows the main window. On exit the modules stop.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using AppConfigurator;
using Dispatcher.Context;
using Dispatcher.Helpers;
using Dispatcher.SystemTasks;
using Dispatcher.Xaml;
using Interfaces;
using Interfaces.DB.Enums;
using log4net;
using log4net.Config;
using Utilities;

namespace Dispatcher
{
	public partial class App
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(App));

		private readonly DispatcherTimer restartTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(1) };

		/// <summary>
		/// Время плановой перезагрузки программы (DateTime.MaxValue, если она не задана)
		/// </summary>
		public static DateTime NextRestartDate { get; private set; }

		/// <summary>
		/// Как часто терминал связывается с сервером
		/// </summary>
		public static TimeSpan ConnectInterval { get; private set; }

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			XmlConfigurator.Configure();
			Logger.Info("Запуск программы");
			try
			{
				// The modules are registered first: the main window and its first page read them. The
				// window comes before the modules start: the remote controller records the customer's
				// taps on it.
				var uiManager = new UIManager(Dispatcher);
				DependencyConfigurator.Register(uiManager);
				MainWindow = new UIWindow();
				DependencyConfigurator.Initialize();
				uiManager.Attach(ModuleContext.RequisitesValidator, ModuleContext.PaymentsReceiver);
				// The link checks wait for the connection manager's Initialize, so they start here.
				ModuleContext.ConnectionManager.Start();
				SystemTaskDispatcher.Dispatch();
				ScheduleRestart();

				MainWindow.Show();
			}
			catch (Exception ex)
			{
				Logger.Fatal("Ошибка запуска программы", ex);
				Shutdown(1);
			}
		}

		protected override void OnExit(ExitEventArgs e)
		{
			DependencyConfigurator.UnregisterAndUninitialize();
			Logger.InfoFormat("Завершение программы (код {0})", e.ApplicationExitCode);
			base.OnExit(e);
		}

		/// <summary>
		/// The program restarts every RestartFrequency days at RestartOccursAt (kiosk properties),
		/// once no customer is served; the server is called every PingFrequency seconds.
		/// </summary>
		private void ScheduleRestart()
		{
			var kioskData = DBContext.KioskData;
			int seconds, days;
			TimeSpan time;
			ConnectInterval = TimeSpan.FromSeconds(int.TryParse(kioskData.GetKioskProperty(KioskPropertyKeys.PingFrequency), out seconds) ? seconds : 600);
			NextRestartDate = int.TryParse(kioskData.GetKioskProperty(KioskPropertyKeys.RestartFrequency), out days) && days > 0 &&
			                  TimeSpan.TryParse(kioskData.GetKioskProperty(KioskPropertyKeys.RestartOccursAt), out time)
				? DateTime.Today.AddDays(days).Add(time)
				: DateTime.MaxValue;
			Logger.InfoFormat("Плановая перезагрузка: {0}", NextRestartDate);

			restartTimer.Tick += (sender, args) =>
			{
				if (DateTime.Now >= NextRestartDate && !ModuleContext.UIManager.IsUserActive)
				{
					restartTimer.Stop();
					DispatcherController.ShutdownDispatcher(ExitReason.Restart);
				}
			};
			restartTimer.Start();
		}
	}
}
