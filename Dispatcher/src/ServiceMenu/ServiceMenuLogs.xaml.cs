/*
 * Tails the application's log file and shows its entries in a filterable list. A one-second timer
 * started on load calls Read, which reads only the bytes written since the last read, splits them
 * into entries at each timestamp, parses each with ParseValue and appends it to dataSource.
 * UpdateItemSource then rebinds the list through a filter on the unchecked levels and scrolls to
 * the end. Stopping the timer in TimerTimeout or on Return ends the polling.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Helpers;
using Dispatcher.Helpers;

namespace Dispatcher.ServiceMenu
{
	public partial class ServiceMenuLogs
		: ServiceMenuPage
	{
		private bool isFirstLaunch = true;
		/// <summary>
		/// Byte position in the log file where the next read starts, so each tick reads only
		/// appended text.
		/// </summary>
		private long currentOffset;
		private readonly DispatcherTimer timer;
		private string path;
		private readonly object locker = new object();
		private readonly ObservableCollection<LogItem> dataSource = new ObservableCollection<LogItem>();
		private ScrollViewer scroller;

		public ServiceMenuLogs()
		{
			InitializeComponent();
			// Built here but started only in RootLoaded.
			timer = new DispatcherTimer
			{
				Interval = TimeSpan.FromSeconds(1)
			};
			timer.Tick += TimerElapsed;

			Logger.Info("Loaded page => ServiceMenuLogs");
		}
		
		private void TimerElapsed(object sender, EventArgs e)
		{
			Read();
		}

		private string Path
		{
			get
			{
				if (string.IsNullOrEmpty(path))
				{
					// Built once from the root of the system drive, so the log is looked for on
					// the drive that holds Windows.
					path = System.IO.Path.GetPathRoot(Environment.SystemDirectory) + @"Dispatcher\Logs\Dispatcher.log";
				}
				return path;
			}
		}

		#region Overrides

		protected override void OnInitialized(EventArgs e)
		{
			// Registered on the page, so every ToggleButton below it triggers a rebind, including
			// ScrollToEndCheckBox, since CheckBox derives from ToggleButton.
			AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(ToggleButtonChecked));
			AddHandler(ToggleButton.UncheckedEvent, new RoutedEventHandler(ToggleButtonChecked));

			base.OnInitialized(e);
		}
		
		#endregion
		
		private void ToggleButtonChecked(object sender, RoutedEventArgs routedEventArgs)
		{
			UpdateItemSource();
		}
		
		private void UpdateItemSource()
		{
			try
			{
				// Holds the levels to hide, so an entry shows unless its button is unchecked.
				var filter = new List<LogItemType>();
				if (FilterInfo.IsChecked == false) filter.Add(LogItemType.Info);
				if (FilterDebug.IsChecked == false) filter.Add(LogItemType.Debug);
				if (FilterError.IsChecked == false) filter.Add(LogItemType.Error);
				if (FilterWarn.IsChecked == false) filter.Add(LogItemType.Warn);
				if (FilterFatal.IsChecked == false) filter.Add(LogItemType.Fatal);

				// The Where query is evaluated lazily and does not report changes, so entries
				// added later appear only when this assignment runs again.
				LbxMain.ItemsSource = dataSource.Where(o => !filter.Contains(o.Type));
				
				ScrollToEnd();
			}
			catch (Exception e)
			{
				Logger.Debug(e.Message, e);
			}
		}

		private void ScrollToEnd()
		{
			// The first call always scrolls and clears the flag; after that it scrolls only when
			// the list has items and the checkbox is checked.
			if (!isFirstLaunch && (LbxMain.Items.Count <= 0 || ScrollToEndCheckBox.IsChecked != true))
			{
				return;
			}
			isFirstLaunch = false;
			if (scroller == null)
			{
				scroller = VisualTreeHelper.FindChild<ScrollViewer>(LbxMain);
			}
			scroller?.ScrollToBottom();
		}

		public bool Read()
		{
			// A caller that can't take the lock at once gets false instead of waiting.
			if (Monitor.TryEnter(locker))
			{
				try
				{
					if (!File.Exists(Path))
					{
						return false;
					}
					try
					{
						string tail;

						using (var reader = new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
						{
							//Set file pointer to last read bytes in log file
							using (var file = new StreamReader(reader, Encoding.UTF8))
							{
								if (currentOffset > reader.Length)
								{
									currentOffset = 0;
								}
								file.BaseStream.Position = currentOffset;
								tail = file.ReadToEnd();
								// The offset is saved before parsing, so if parsing throws, that
								// text is not read again and entries added before the failure stay
								// in the list.
								currentOffset = file.BaseStream.Position;
							}
						}

						if (string.IsNullOrEmpty(tail))
						{
							return true;
						}
						// Each timestamp starts an entry, so lines without one, such as stack
						// traces, stay with the entry above them.
						var matchesDate = Regex.Matches(tail, @"\d{4}-\d\d-\d\d \d\d:\d\d:\d\d,\d{3}");
						for (int i = 0; i < matchesDate.Count; i++)
						{
							LogItem logItem = ParseValue(matchesDate[i], tail);
							dataSource.Add(logItem);
						}

						UpdateItemSource();

						return true;
					}
					catch (Exception)
					{
						return false;
					}
				}
				finally
				{
					Monitor.Exit(locker);
				}
			}

			return false;
		}

		private LogItem ParseValue(Match match, string cache)
		{
			Match next = match.NextMatch();
			// An entry runs from its timestamp to the next one, or to the end of the text for the
			// last entry.
			string content = next.Success ? cache.Substring(match.Index, next.Index - match.Index) : cache.Substring(match.Index);
			DateTime date = DateTime.ParseExact(content.Substring(0, 23), "yyyy-MM-dd HH:mm:ss,fff", CultureInfo.InvariantCulture);
			int threadNameIndexStart = content.IndexOf("[", StringComparison.Ordinal);
			int threadNameIndexEnd = content.IndexOf("]", StringComparison.Ordinal);
			string threadName = content.Substring(threadNameIndexStart + 1, threadNameIndexEnd - threadNameIndexStart - 1).Trim();
			// The level is the 7 characters after ']': for "[7] INFO  Started", " INFO  " trims to
			// "INFO", parsed case-insensitively, and the message starts 8 characters after ']',
			// giving "Started".
			string itemTypeString = content.Substring(threadNameIndexEnd + 1, 7).Trim();
			LogItemType itemType = (LogItemType)Enum.Parse(typeof(LogItemType), itemTypeString, true);
			string messageContent = content.Substring(threadNameIndexEnd + 8).Trim();


			return new LogItem
			{
				Date = date,
				Message = messageContent,
				ThreadName = threadName,
				Type = itemType
			};
		}
		
		private void LoadServicesPage()
		{
			TimerTimeout();
		}

		#region Event handlers

		private void ButtonExitClick(object sender, RoutedEventArgs e)
		{
			LoadServicesPage();
		}

		private void ButtonReturnClick(object sender, RoutedEventArgs e)
		{
			timer.Stop();
			UIDispatcher.ScreenContent = new ServiceMenuService();
		}

		private void RootLoaded(object sender, RoutedEventArgs e)
		{
			timer.Start();

			Read();
			UpdateItemSource();
		}

		#endregion

		private void ButtonShowLogsClick(object sender, RoutedEventArgs e)
		{
			Read();
		}

		#region Notify handlers

		public override void TimerTimeout()
		{
			// Stops polling before the base page handles the timeout; Exit also comes through
			// here.
			timer.Stop();
			base.TimerTimeout();
		}

		#endregion
	}

	/// <summary>
	/// Orders entries by Date, earliest first.
	/// </summary>
	public class LogItemDateComparer:IComparer<LogItem>
	{
		public int Compare(LogItem x, LogItem y)
		{
			return DateTime.Compare(x.Date, y.Date);
		}
	}

	public struct LogItem
	{
		public DateTime Date
		{get;set;}
		public string ThreadName
		{get;set;}
		public LogItemType Type
		{get;set;}
		public string Message
		{get;set;}
	}
}
