/*
 * Collects a ticket number, a travel date and a phone number, then starts a FindReservation
 * validation. Tapping the date box opens a calendar that allows only today up to the day before
 * six months ahead. Next checks the three inputs in screen order, copies them into UserVariables,
 * then calls BeginValidate. CloseKioskLock is called both when the page is built and when
 * validation fails.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Dispatcher.Controls;
using Dispatcher.Controls.Buttons;
using Dispatcher.Controls.Inputs;
using Dispatcher.Helpers;
using Garvifen.Common.BusinessObjects.Validation;

namespace Dispatcher.Xaml.DrarelinBlock
{
    /// <summary>
    /// Interaction logic for DrarelinBlockEnter.xaml
    /// </summary>
    public partial class DrarelinBlockEnterClass : Page
    {
        #region Constructors

        public DrarelinBlockEnterClass()
        {
            InitializeComponent();
            ClientService.IsValid = false;
            RequisitesValidator.CloseKioskLock(null);
        }

        #endregion

        #region Methods

        private void ShowAnimDatePicker(Interfaces.UI.Interfaces.ITextInput sender)
        {
            List<System.Windows.Controls.CalendarDateRange> dates = new List<System.Windows.Controls.CalendarDateRange>();

            // Both ranges are blacked out. Everything before today is blocked, and so is
            // everything from today plus six months on, since AddMonths(6) itself is the start of
            // the second range. The last date that can be picked is therefore the day before the
            // same day-of-month six months later.
            var beforeOldDate = new System.Windows.Controls.CalendarDateRange(System.DateTime.MinValue, System.DateTime.Today.AddDays(-1));
            var afterFuturDate = new System.Windows.Controls.CalendarDateRange(System.DateTime.Today.AddMonths(6), System.DateTime.MaxValue);

            dates.Add(beforeOldDate);
            dates.Add(afterFuturDate);

            UIDispatcher.ShowDatePicker(sender, new System.Collections.ObjectModel.ReadOnlyCollection<System.Windows.Controls.CalendarDateRange>(dates), System.Windows.Controls.CalendarMode.Month);
        }

        #endregion

        #region EventHAndlers

        /// <summary>
        /// The XAML wires this to the date box's MouseUp, not PreviewMouseDown. The sender is
        /// passed on as ITextInput.
        /// </summary>
        private void TbxTicketStartDatePreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ShowAnimDatePicker(sender as Interfaces.UI.Interfaces.ITextInput);
        }

        private void NextClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // The checks stop at the first incomplete field. Later fields are then not checked,
            // and nothing is written to UserVariables.
            if (!TbxTicketNumber.CheckIsComplete())
            {
                return;
            }

            if (!TbxTicketStartDate.CheckIsComplete())
            {
                return;
            }

            if (!Phone.CheckIsComplete())
            {
                return;
            }

            // The values are stored under these keys before BeginValidate runs, so they are
            // already set when the FindReservation request starts.
            UserVariables["ticket_number"] = TbxTicketNumber.Text;
            UserVariables["ticket_start_date"] = TbxTicketStartDate.Text;
            UserVariables["tel_number"] = Phone.Text;
            RequisitesValidator.BeginValidate(new ValidationParam
                                                  {
                                                      RequestType = "FindReservation",
                                                      OverrideServiceState = true
                                                  });
        }

        #endregion

        /// <summary>
        /// CloseKioskLock(null) runs before the base error handling, as it does in the constructor.
        /// </summary>
        protected override void ValidationError(ValidationParam parameters)
        {
            RequisitesValidator.CloseKioskLock(null);
            base.ValidationError(parameters);
        }
    }
}
