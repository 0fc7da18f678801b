/*
 * Works out a parking fee as the configured hourly cost times the chosen number of hours, and
 * passes it to validation along with the start date, start time and hour count. The hourly cost is
 * read once on load. If "OneHourCost" yields no value, the cost stays zero, so Sum stays zero and
 * IsSumComplete stays false. Sum is recomputed on every read, so a change in hours only needs
 * change notifications.
 */
using System;
using System.Windows;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Buttons;
using Dispatcher.Helpers;
using Garvifen.Common.BusinessObjects;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.Parking
{
	public partial class ParkingEnter
	{
		#region [ - Fields - ]

		private decimal oneHourCost;

		#endregion

		#region Private Methods

		private void ParkingEnterPage_Loaded(object sender, RoutedEventArgs e)
		{
			decimal? parkingOneHourCost = ConverterHelper.ToNullableDecimal(ServiceParametersProvider.GetValue<string>("OneHourCost"));

			if (parkingOneHourCost.HasValue)
			{
				oneHourCost = parkingOneHourCost.Value;
			}
			else
			{
				Logger.WarnFormat("Не задан параметр \"OneHourCost\" для сервиса {0}", ClientServiceManager.CurrentItem.ServiceId);
			}

			// The price is fixed to the computed sum, rounded to two places with Math.Round's
			// default round-half-to-even rule: 2.345 becomes 2.34.
			ClientServiceManager.CurrentItem.IsFixedPrice = true;
			ClientServiceManager.CurrentItem.UserMoneyCash = Math.Round(Sum, 2); 

			NotifyPropertyChanged("Sum");
			NotifyPropertyChanged("IsSumComplete");
		}

		#endregion

		#region [ - Properties - ]

		public decimal Sum
		{
			get
			{
				// Example: a cost of 12.50 and 3 hours gives 37.50, and no count selected counts
				// as 0.
				return oneHourCost * (HourCounter.Count ?? 0);
			}
		}

		public bool IsSumComplete
		{
			get
			{
				return Sum > decimal.Zero;
			}
		}

		#endregion

		#region Controls Events Handlers

		private void CountInputBoxCountChanged(object sender, EventArgs e)
		{
			NotifyPropertyChanged("Sum");
			NotifyPropertyChanged("IsSumComplete");
		}

		private void NextClick(object sender, RoutedEventArgs e)
		{
			// The current local time is recorded as the parking start. The sum is stored again so
			// it matches the final hour count.
			DateTime now = DateTime.Now;
			Variables["start_date", VariableType.UTF8] = now.ToString("dd.MM.yyyy");
			Variables["start_hour", VariableType.UTF8] = now.ToString("HH:mm");
			Variables["hour_count", VariableType.UTF8] = HourCounter.Count;
			ClientServiceManager.CurrentItem.UserMoneyCash = Math.Round(Sum, 2); 

			RequisitesValidator.BeginValidate();
		}

		#endregion
	}
}
