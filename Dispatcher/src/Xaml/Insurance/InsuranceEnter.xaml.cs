/*
 * Insurance entry page: tapping the payer name opens the on-screen text keyboard, and tapping
 * either date field opens a month date picker. Before the picker opens, two CalendarDateRange
 * values are built from today and from the other date field. The gap between the two ranges is 40
 * days wide, anchored on today or on the date already entered.
 */
using Dispatcher.Controls;
using Dispatcher.Helpers;
using Interfaces.UI.Interfaces;
using CalendarDateRange = System.Windows.Controls.CalendarDateRange;
using CalendarMode = System.Windows.Controls.CalendarMode;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace Dispatcher.Xaml.Insurance
{
    public partial class InsuranceEnter : Page
    {
        public InsuranceEnter()
        {
            this.InitializeComponent();
            RequisitesValidator.CloseKioskLock(null);
        }

        /// <summary>
        /// Both DateFrom and DateTo route their MouseUp here, so the sender tells the two fields
        /// apart.
        /// </summary>
        private void DateFromPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.ShowAnimDatePicker(sender as ITextInput);
        }

        private void ShowAnimDatePicker(ITextInput sender)
        {
            List<CalendarDateRange> blackoutDates = new List<CalendarDateRange>();
            CalendarDateRange blackoutBefore;
            CalendarDateRange blackoutAfter;
            // For DateFrom, with today as day D, the first range ends at D-1. The second range
            // starts at the entered DateTo, or at D+39 when DateTo is empty, leaving D to D+38
            // between them.
            if (sender == this.DateFrom)
            {
                blackoutBefore = new CalendarDateRange(DateTime.MinValue, DateTime.Today.AddDays(-1.0));
                blackoutAfter = !string.IsNullOrEmpty(this.DateTo.Text) ? new CalendarDateRange(DateTime.Parse(this.DateTo.Text), DateTime.MaxValue) : new CalendarDateRange(blackoutBefore.End.AddDays(40.0), DateTime.MaxValue);
            }
            else
            {
                // For DateTo, an entered DateFrom F gives a first range ending at F-1 and a second
                // starting at F+39. Without F, the ranges end at today and start at today+40.
                // DateTime.Parse uses the current culture and throws on text it cannot read.
                blackoutBefore = !string.IsNullOrEmpty(this.DateFrom.Text) ? new CalendarDateRange(DateTime.MinValue, DateTime.Parse(this.DateFrom.Text).AddDays(-1.0)) : new CalendarDateRange(DateTime.MinValue, DateTime.Today);
                blackoutAfter = new CalendarDateRange(blackoutBefore.End.AddDays(40.0), DateTime.MaxValue);
            }
            blackoutDates.Add(blackoutBefore);
            blackoutDates.Add(blackoutAfter);
            UIDispatcher.ShowDatePicker(sender, new ReadOnlyCollection<CalendarDateRange>(blackoutDates), CalendarMode.Month);
        }

        private void PayerNameMouseUp(object sender, MouseButtonEventArgs e)
        {
            UIDispatcher.ShowTextKeyboard(sender as ITextInput, false, null);
        }
    }
}
