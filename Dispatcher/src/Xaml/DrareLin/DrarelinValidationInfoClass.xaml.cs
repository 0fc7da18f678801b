/*
 * Shows the selected trip's number for checking and routes onward: Back returns to the current
 * item's entry page, while Next and both dialog confirmations lead to the same summary or payment
 * page.
 */
using Dispatcher.Helpers;
using Dispatcher.Controls;
using System.Windows;
using Dispatcher.Controls.Buttons;
using Garvifen.Common.BusinessObjects;

using Utilities.ExtensionHelpers;

using Dispatcher.Context;

namespace Dispatcher.Xaml.Drarelin
{
    public partial class DrarelinValidationInfoClass
    {
        public DrarelinValidationInfoClass()
        {
            // FillData must run after InitializeComponent, which creates TbxTrainNumber.
            InitializeComponent();
            FillData();
        }

        private void FillData()
        {
            // Reads the TripInfoItem that earlier pages stored under SelectedTripItem; only its
            // TripNumber is shown.
            var trip = Variables.ValueFor<TripInfoItem>("SelectedTripItem");
            TbxTrainNumber.Text = trip.TripNumber;
        }

        private void BackClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.LoadPage(ClientServiceManager.CurrentItem.EntryPage);
        }
        private void NextClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.LoadSummaryOrReceivePaymentPage();
        }
        protected override void DialogAccept(object sender)
        {
            UIDispatcher.LoadSummaryOrReceivePaymentPage();
        }
        protected override void DialogOK(object sender)
        {
            UIDispatcher.LoadSummaryOrReceivePaymentPage();
        }
    }
}
