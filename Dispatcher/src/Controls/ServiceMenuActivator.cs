/*
 * An invisible label that opens the service menu after three presses in quick succession. Each
 * press bumps a counter and starts a 5-second timer. The timer's tick clears the counter, so
 * presses spread too far apart never reach three.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Dispatcher.Helpers;

namespace Dispatcher.Controls
{
	public class ServiceMenuActivator : Label
	{
		private int currentClickCount;
		private const int ClickCount = 3;

		private readonly DispatcherTimer timeoutTimer = new DispatcherTimer()
		{
			Interval = TimeSpan.FromSeconds(5),
			IsEnabled = false
		};

		public ServiceMenuActivator()
		{
			timeoutTimer.Tick += (s, e) =>
				{
					timeoutTimer.Stop();
					currentClickCount = 0;
				};
			MouseDown += ServiceMenuActivatorMouseDown;
			// A Transparent background, unlike a null one, lets the whole area of the label
			// receive mouse presses.
			Background = Brushes.Transparent;
		}

		protected virtual void ServiceMenuActivatorMouseDown(object sender, MouseButtonEventArgs e)
		{
			currentClickCount++;
			timeoutTimer.Start();
			// For example, presses at 0, 1 and 2 seconds reach 3 and open the menu. Two presses
			// followed by a 5-second pause are wiped out by the tick.
			if (currentClickCount >= ClickCount)
			{
				UIDispatcher.ShowServiceMenu();
				currentClickCount = 0;
				timeoutTimer.Stop();
			}
		}
	}
}
