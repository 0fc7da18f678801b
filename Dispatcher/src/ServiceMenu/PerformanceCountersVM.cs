/*
 * Feeds three rolling graphs for the service menu: processor load, available physical memory and
 * this process's private memory. A DispatcherTimer ticks once a second and appends one timestamped
 * sample to each LimitedCollection. The collections are pre-filled with empty points so the graphs
 * start at full width. Unload must be called to stop the timer.
 */
using System.Windows.Threading;
using Dispatcher.Collections;
using System.Diagnostics;
using System;

namespace Dispatcher.ServiceMenu
{
	internal class PerformanceCountersVM
	{
		private readonly DispatcherTimer graphReloadTimer = new DispatcherTimer
		{
			Interval = TimeSpan.FromSeconds(1.0)
		};

		private readonly LimitedCollection<CounterValueData> cpuUsage = new LimitedCollection<CounterValueData>{
			Limit = 20
		};

		private readonly LimitedCollection<CounterValueData> memoryUsage = new LimitedCollection<CounterValueData>{
			Limit = 20
		};

		private readonly LimitedCollection<CounterValueData> dispatcherMemoryUsage = new LimitedCollection<CounterValueData>{
			Limit = 20
		};

		private readonly PerformanceCounter cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
		private readonly PerformanceCounter ramCounter = new PerformanceCounter("Memory", "Available MBytes");

		public PerformanceCountersVM()
		{
			GenerateEmptyGraph();

			graphReloadTimer.Tick += GraphReloadTimerTick;
			graphReloadTimer.Start();
		}

		public void Unload()
		{
			graphReloadTimer.Stop();
			graphReloadTimer.Tick -= GraphReloadTimerTick;
		}
		
		private void GenerateEmptyGraph() 
		{
			// Twenty null-valued points, matching each collection's Limit. Being structs, the
			// values are copied into all three collections.
			var counterData = new CounterValueData[20];
			for (int i = 0; i < counterData.Length; i++)
			{
				var val = new CounterValueData(null);
				counterData[i] = val;
			}

			cpuUsage.AddRange(counterData);

			memoryUsage.AddRange(counterData);

			dispatcherMemoryUsage.AddRange(counterData);
		}
		
		private void GraphReloadTimerTick(object sender, EventArgs e)
		{
			CPUUsage.Add(new CounterValueData(CurrentCPUUsage));
			MemoryUsage.Add(new CounterValueData(CurrentAvailableRAM));
			DispatcherMemoryUsage.Add(new CounterValueData(CurrentDispatcherMemory));
		}
		
		public LimitedCollection<CounterValueData> CPUUsage
		{
			get { return cpuUsage; }
		}

		public LimitedCollection<CounterValueData> MemoryUsage
		{
			get { return memoryUsage; }
		}

		public LimitedCollection<CounterValueData> DispatcherMemoryUsage
		{
			get { return dispatcherMemoryUsage; }
		}

		public float CurrentCPUUsage
		{
			// This is a rate counter, so the first NextValue call on a new counter returns 0 and
			// the first real CPU sample reads 0.
			get { return cpuCounter.NextValue(); }
		}

		public float CurrentAvailableRAM
		{
			// Free physical memory in megabytes, not the memory in use.
			get { return ramCounter.NextValue(); }
		}

		public long CurrentDispatcherMemory
		{
			// Whole mebibytes by integer division; for example, 157286400 bytes / 1024 / 1024 =
			// 150.
			get { return Process.GetCurrentProcess().PrivateMemorySize64 / 1024 / 1024; }
		}
	}

	internal struct CounterValueData
	{
		public CounterValueData(double? val)
			: this()
		{
			Time = DateTime.Now;
			Value = val;
		}
		
		public DateTime Time { get; set; }

		public double? Value { get; set; }

		public override string ToString()
		{
			return Value.ToString();
		}
	}
}
