/*
 * Backs the car-type and seat selection step. The train is deserialized once from the
 * train_info_json variable, and its cars are grouped by car type into Types. Reading Types also
 * selects the first group, and CurrentCars depends on that selection. The chosen car, seat count,
 * seat range, lower places, NoClothes flag and phone are mirrored into user variables under fixed
 * keys, where SummaryVm reads the seat count back.
 */
using System.Linq;
using Dispatcher.Controls;
using Newtonsoft.Json;
using Garvifen.Common.BusinessObjects.Tickets.UZ;
using TrainInfo = Garvifen.Common.BusinessObjects.Tickets.UZ.TrainInfo;

namespace Dispatcher.Xaml.TicketsUA
{
	#region Using Directives

	#endregion

	internal class TrainTypeSelectVM : PageVM
	{
		private TrainInfo train;
		private GroupedType[] types;
		private GroupedType selectedType;
		private bool noClothes;
		private string phoneNumber;
		private Car selectedCar;
		private int selectedSeats;
		private string seatRange;
		private int lowerPlaces;
		public TrainInfo Train
		{
			get
			{
				if (train == null)
				{
					var json = Variables.ValueFor<string>("train_info_json");
					train = JsonConvert.DeserializeObject<TrainInfo>(json);
				}
				return train;
			}
		}

		public GroupedType[] Types
		{
			get
			{
				if (types == null)
				{
					var trainInfo = Train;
					// Each group's Amount is the highest TicketCost among its cars, and FreeSeats
					// is the total count of their free-seat ids. For example, two Kype cars
					// costing 300 and 350 with 4 and 2 free seats give Amount 350 and FreeSeats 6.
					types = trainInfo.Cars
						.GroupBy((o) => o.CarType)
						.Select((o) => new GroupedType()
							{
								Amount =  o.Max((k) => k.TicketCost),
								FreeSeats = o.Sum((k) => k.FreeSeatsIds.Length),
								Type = o.Key
							}).ToArray();
					SelectedType = types.FirstOrDefault();
				}
				return types;
			}
		}
		public GroupedType SelectedType
		{
			get { return selectedType; }
			set
			{
				selectedType = value;
				NotifyPropertyChanged("SelectedType");
				// CurrentCars has no field of its own, so the bound car list refreshes only
				// through this extra notification.
				NotifyPropertyChanged("CurrentCars");
			}
		}

		public System.Collections.Generic.IEnumerable<Car> CurrentCars
		{
			// At most the first seven cars of the selected type are offered, in their order in
			// Train.Cars.
			get { return Train.Cars.Where((o) => o.CarType == selectedType.Type).Take(7); }
		}

		public bool NoClothes
		{
			get { return noClothes; }
			set
			{
				if (noClothes != value)
				{
					noClothes = value;
					NotifyPropertyChanged("NoClothes");
				}
				// Written on every set, even when the value is unchanged.
				UserVariables["no_clothes"] = value;
			}
		}

		public string PhoneNumber
		{
			get { return phoneNumber; }
			set
			{
				if (phoneNumber != value)
				{
					phoneNumber = value;
					UserVariables["tel_number"] = value;
					NotifyPropertyChanged("PhoneNumber");
				}
			}
		}

		public Car SelectedCar
		{
			get { return selectedCar; }
			set
			{
				if (selectedCar != value)
				{
					selectedCar = value;
					NotifyPropertyChanged("SelectedCar");
					if (value != null)
					{
						UserVariables["car_number"] = value.Name;
						UserVariables["car_type"] = value.CarType;
						UserVariables["car_id"] = value.Id;
					}
				}
			}
		}

		public int SelectedSeats
		{
			get { return selectedSeats; }
			set
			{
				if (selectedSeats != value)
				{
					selectedSeats = value;
					NotifyPropertyChanged("SelectedSeats");
					UserVariables["seats_count"] = value;
				}
			}
		}

		public string SeatRange
		{
			get { return seatRange; }
			set
			{
				seatRange = value;
				NotifyPropertyChanged("SeatRange");
				UserVariables["range_place"] = value;
			}
		}

		public int LowerPlaces
		{
			get { return lowerPlaces; }
			set
			{
				if (lowerPlaces != value)
				{
					lowerPlaces = value;
					NotifyPropertyChanged("LowerPlaces");
					UserVariables["count_down"] = value;
				}
			}
		}

		public TrainTypeSelectVM()
		{
			// LowerPlaces starts at 0 and its setter writes only on change, so setting it to 0
			// would never create count_down; it is seeded here instead.
			UserVariables["count_down"] = 0;
		}
	}
}
