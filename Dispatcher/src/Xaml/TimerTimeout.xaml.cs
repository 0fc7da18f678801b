/*
 * Runs a page inactivity timeout using two one-shot timers started together from the current
 * screen page's timeout. When the half-time timer fires, the countdown control is shown for the
 * remaining half of the timeout. When the full timer fires, the UI dispatcher is told the page
 * timed out. StopTimer hides the control and stops everything, and StartTimer always calls it
 * first. This means pressing the "still here" button restarts the whole cycle from the page's own
 * timeout.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using Dispatcher.Helpers;
using PostSharp.Patterns.Diagnostics;

namespace Dispatcher.Xaml
{
    /// <summary>
    /// Interaction logic for TimerTimeout.xaml
    /// </summary>
    public partial class TimerTimeout : UserControl
    {
		/// <summary>
		/// AutoReset is false, so each timer fires once per Start.
		/// </summary>
		readonly Timer timeoutTimer = new Timer { Enabled = false, AutoReset = false };
        readonly Timer halfTimeoutTimer = new Timer { Enabled = false, AutoReset = false };

        public TimerTimeout()
        { 
            InitializeComponent();
            // The timers tick on a pool thread; the handlers show the countdown and change the
            // page, so they run on the UI thread.
            timeoutTimer.Elapsed += (sender, e) => Dispatcher.BeginInvoke(new ElapsedEventHandler(timeoutTimer_Elapsed), sender, e);
            halfTimeoutTimer.Elapsed += (sender, e) => Dispatcher.BeginInvoke(new ElapsedEventHandler(halfTimeoutTimer_Elapsed), sender, e);
        }
        [Diagnostic]
        void halfTimeoutTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Integer division: a 45-second timeout shows a 22-second countdown, starting at the
            // 22.5-second mark.
            TimerControl.Interval = currentInterval / 2;
            TimerControl.Start();
            Visibility = Visibility.Visible;
        }

        void timeoutTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            OnTimeout();
        }

        /// <summary>
        /// Starts timer.
        /// </summary>
        /// <param name="timeout">If timeout is null - start with current page timeout</param>
        [Diagnostic]
        public void StartTimer(int? timeout = null)
        {
            StopTimer();
            var page = UIDispatcher.ScreenPage;
            if (page != null)
            {
                // Timeout is in seconds. With 60, the timeout timer gets 60000 ms and the half
                // timer 30000 ms. If no screen page exists, the timers stay stopped after the
                // StopTimer call above.
                currentInterval = timeout ?? page.Timeout;
                
                var ms = TimeSpan.FromSeconds(currentInterval).TotalMilliseconds;
                timeoutTimer.Interval = ms;
                timeoutTimer.Start();

                // ReSharper disable once RedundantBoolCompare
                if ((page.ShowTimer == true) &&
                    (UIDispatcher.CurrentPage != UIDispatcher.StartPage) &&
                    (UIDispatcher.CurrentPage != "UIStart"))
                {
                    halfTimeoutTimer.Interval = ms / 2;
                    halfTimeoutTimer.Start();
                }
            }
        }

        /// <summary>
        /// The seconds used by the last StartTimer; the half-time handler derives the countdown
        /// length from it.
        /// </summary>
        private int currentInterval;


        [Diagnostic]
        public void StopTimer()
        {
            Visibility = Visibility.Collapsed;
            timeoutTimer.Stop();
            halfTimeoutTimer.Stop();
            TimerControl.Stop();
        }

        private void OnTimeout()
        {
            UIDispatcher.OnTimerTimeout();
        }

        private void StillHereClicked(object sender, RoutedEventArgs e)
        {
            // Passes no timeout, so a custom timeout given earlier is replaced by the page's own
            // value.
            StartTimer();
        }
	}
}
