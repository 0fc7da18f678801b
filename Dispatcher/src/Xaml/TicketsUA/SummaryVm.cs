/*
 * Builds the text lines of the trip summary. The train comes from TrainSelectVM, the car from
 * TrainTypeSelectVM, and the seats from variables, with labels translated through the language
 * context. Both models are fetched lazily through VariableCachedData.ModelFor and then kept, while
 * every property is recomputed on each read.
 */
using System;
using System.Globalization;
using Dispatcher.Controls;
using Garvifen.Common.BusinessObjects.Tickets.UZ;
using Utilities;

namespace Dispatcher.Xaml.TicketsUA
{
	internal class SummaryVm : PageVM
	{
		private TrainSelectVM trainVM;

		public TrainSelectVM TrainVM
		{
			get { return trainVM ?? (trainVM = VariableCachedData.ModelFor<TrainSelectVM>()); }
		}

		private TrainTypeSelectVM seatSelectVM;

		public TrainTypeSelectVM SeatSelectVM
		{
			get { return seatSelectVM ?? (seatSelectVM = VariableCachedData.ModelFor<TrainTypeSelectVM>()); }
		}

		public string From
		{
			get { return TrainVM.SelectedTrain.DepartureStation; }
		}

		public string To
		{
			get { return TrainVM.SelectedTrain.ArrivalStation; }
		}

		public string TimeFrom
		{
			get
			{
				var dateTime = TrainVM.SelectedTrain.DepartureDate;
				// The invariant culture keeps the date text independent of the current display
				// language.
				return dateTime.ToString(CultureInfo.InvariantCulture);
			}
		}

		public string TimeTo
		{
			get
			{
				var dateTime = TrainVM.SelectedTrain.ArrivalDate;
				return dateTime.ToString(CultureInfo.InvariantCulture);
			}
		}

		public string Name
		{
			get
			{
				// For a trip of 5 h 30 min, the values 5 and 30 are placed before the hour and
				// minute labels.
				return
					string.Format("{0} {1} ({2}- {3} {4} {5} {6})", languageContext.Translate(1285), /*№ поезда: */
						TrainVM.SelectedTrain.Name, /*Название поезда*/
						languageContext.Translate(1288),/*время в пути*/
						TrainVM.SelectedTrain.TravelTimeTS.Hours,
						languageContext.Translate(1289),/*час*/
						TrainVM.SelectedTrain.TravelTimeTS.Minutes,
						languageContext.Translate(1290)/*мин*/);
			}
		}

		public string Type
		{
			get
			{
				var carType = SeatSelectVM.SelectedCar.CarType;
				string type = string.Empty;
				// A car type not listed below leaves type empty; TrimEnd strips trailing blanks
				// from the translated label.
				switch (carType)
				{
					case CarType.Platzkart:
						type = languageContext.Translate(1291);
						break;
					case CarType.Kype:
						type = languageContext.Translate(1292);
						break;
					case CarType.Lux:
						type = languageContext.Translate(1293);
						break;
					case CarType.Sit:
						type = languageContext.Translate(1294);
						break;
					case CarType.SitVip:
						type = languageContext.Translate(1295);
						break;
					case CarType.Shared:
						type = languageContext.Translate(1296);
						break;
				}
				return string.Format("{0}: {1} ({2})", languageContext.Translate(1334), SeatSelectVM.SelectedCar.Name, type.TrimEnd());
			}
		}

		public string Seats
		{
			// seats_count is written by TrainTypeSelectVM.SelectedSeats, and both values are read
			// from the full variable set.
			get { return string.Format("{0} {1} ({2})", languageContext.Translate(1363), Variables["seats_count"], Variables["seats_numbers"]); }
		}

		/// <summary>
		/// Field initializers run at construction, so this is resolved before any getter above uses
		/// it.
		/// </summary>
		private readonly Interfaces.Language.ILanguageContext languageContext = DependencyManager.Resolve<Interfaces.Language.ILanguageContext>();
	}
}
