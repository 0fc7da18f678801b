/*
 * Runs the scheduled system tasks of the settings (SystemTaskSettings, edited in the service
 * menu). Dispatch takes the enabled tasks anew; a timer checks them once a minute:
 * - Shutdown: the computer shuts down when the clock passes BeginTime (minutes after midnight);
 * - IdleSleep, IdleHibernate, IdleScreenOff: between BeginTime and EndTime, while no customer is
 *   served and nobody touched the screen for a minute, the computer sleeps or hibernates or the
 *   screen goes off;
 * - RebootOnNoClick: between BeginTime and EndTime the computer reboots when nobody touched the
 *   screen for Options minutes;
 * - LowMemoryReboot: every BeginTime minutes the computer reboots when less than Options megabytes
 *   of memory are free.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Dispatcher.Context;
using Garvifen.Common.BusinessObjects.SystemEvent;
using Interfaces;
using log4net;
using Utilities;

namespace Dispatcher.SystemTasks
{
	public static class SystemTaskDispatcher
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(SystemTaskDispatcher));
		private static readonly TimeSpan CheckInterval = TimeSpan.FromMinutes(1);
		private static readonly object Locker = new object();
		private static Timer timer;
		private static SystemTaskSetting[] tasks = new SystemTaskSetting[0];
		private static DateTime lastCheck;
		private static DateTime lastMemoryCheck;

		/// <summary>
		/// (Пере)запланировать системные задачи из настроек
		/// </summary>
		public static void Dispatch()
		{
			lock (Locker)
			{
				tasks = (ModuleContext.Settings.SystemTaskSettings.Settings ?? new SystemTaskSetting[0]).Where(o => o.IsEnabled).ToArray();
				lastCheck = lastMemoryCheck = DateTime.Now;
				if (timer == null)
					timer = new Timer(state => Check(), null, CheckInterval, CheckInterval);
			}
			Logger.InfoFormat("Системных задач запланировано: {0}", tasks.Length);
		}

		private static void Check()
		{
			lock (Locker)
			{
				var now = DateTime.Now;
				try
				{
					foreach (var task in tasks)
						Run(task, now);
				}
				catch (Exception e)
				{
					Logger.Error("Ошибка выполнения системной задачи", e);
				}
				lastCheck = now;
			}
		}

		private static void Run(SystemTaskSetting task, DateTime now)
		{
			var minute = now.TimeOfDay.TotalMinutes;
			var inPeriod = task.BeginTime <= task.EndTime
				? minute >= task.BeginTime && minute < task.EndTime
				: minute >= task.BeginTime || minute < task.EndTime;
			int value;
			switch (task.EventType)
			{
				case SystemEventType.Shutdown:
					// The moment is passed when it lies between the previous check and this one.
					var moment = now.Date.AddMinutes(task.BeginTime);
					if (moment > now)
						moment = moment.AddDays(-1);
					if (moment > lastCheck)
						Exit(task, ExitReason.OsShutdown);
					break;
				case SystemEventType.IdleSleep:
				case SystemEventType.IdleHibernate:
				case SystemEventType.IdleScreenOff:
					if (inPeriod && IdleTime >= CheckInterval && !ModuleContext.UIManager.IsUserActive)
					{
						Logger.InfoFormat("Системная задача {0}", task.EventType);
						if (task.EventType == SystemEventType.IdleScreenOff)
							SendMessage(new IntPtr(0xFFFF), 0x0112, new IntPtr(0xF170), new IntPtr(2)); // SC_MONITORPOWER: off
						else
							SetSuspendState(task.EventType == SystemEventType.IdleHibernate, false, false);
					}
					break;
				case SystemEventType.RebootOnNoClick:
					if (inPeriod && int.TryParse(task.Options, out value) && IdleTime >= TimeSpan.FromMinutes(value))
						Exit(task, ExitReason.OsReboot);
					break;
				case SystemEventType.LowMemoryReboot:
					if (now - lastMemoryCheck < TimeSpan.FromMinutes(task.BeginTime))
						break;
					lastMemoryCheck = now;
					using (var counter = new PerformanceCounter("Memory", "Available MBytes"))
					{
						if (int.TryParse(task.Options, out value) && counter.NextValue() < value)
							Exit(task, ExitReason.OsReboot);
					}
					break;
			}
		}

		private static void Exit(SystemTaskSetting task, ExitReason reason)
		{
			Logger.InfoFormat("Системная задача {0}: {1}", task.EventType, reason);
			DispatcherController.ShutdownDispatcher(reason);
		}

		/// <summary>
		/// Время с последнего касания экрана (ввода)
		/// </summary>
		private static TimeSpan IdleTime
		{
			get
			{
				var info = new LastInputInfo { Size = (uint)Marshal.SizeOf(typeof(LastInputInfo)) };
				GetLastInputInfo(ref info);
				return TimeSpan.FromMilliseconds(unchecked((uint)Environment.TickCount - info.Time));
			}
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct LastInputInfo
		{
			public uint Size;
			public uint Time;
		}

		[DllImport("user32.dll")]
		private static extern bool GetLastInputInfo(ref LastInputInfo info);

		[DllImport("user32.dll")]
		private static extern IntPtr SendMessage(IntPtr window, uint message, IntPtr wParam, IntPtr lParam);

		[DllImport("powrprof.dll")]
		private static extern bool SetSuspendState(bool hibernate, bool forceCritical, bool disableWakeEvent);
	}
}
