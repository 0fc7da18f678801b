/*
 * Visible countdown: Start shows Interval seconds and counts them down once a second to 0, Stop
 * halts it. It must be started and stopped on the UI thread.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Dispatcher.Controls.Primitive
{
	public class StopwatchTimer : TextBlock
	{
		private readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
		private int secondsLeft;

		public StopwatchTimer()
		{
			timer.Tick += TimerTick;
		}

		/// <summary>
		/// Seconds to count down from.
		/// </summary>
		public int Interval { get; set; }

		public void Start()
		{
			secondsLeft = Interval;
			Text = secondsLeft.ToString(CultureInfo.InvariantCulture);
			timer.Start();
		}

		public void Stop()
		{
			timer.Stop();
		}

		private void TimerTick(object sender, EventArgs e)
		{
			if (secondsLeft > 0)
				secondsLeft--;
			Text = secondsLeft.ToString(CultureInfo.InvariantCulture);
			if (secondsLeft == 0)
				timer.Stop();
		}
	}
}
