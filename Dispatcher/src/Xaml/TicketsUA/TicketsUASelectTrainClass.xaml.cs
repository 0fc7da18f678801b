/*
 * Shows a scrollable list of trains, six at a time, and moves on to seat selection once validation
 * succeeds. The page uses a TrainSelectVM from VariableCachedData as its DataContext. The view
 * model deserializes the train list once from the "trains_list_json" variable, shows a window of
 * it through CurrentItems and stores the chosen train's name in "train_number". Scroll clicks only
 * shift the window offset, and the offset setter raises the change notifications that refresh the
 * bound list and arrow states. The converters turn a Train into localized display text, with their
 * labels looked up once when each converter is built.
 */
namespace Dispatcher.Xaml.TicketsUA
{
	using System;
	using System.Globalization;
	using System.Linq;
	using System.Text;
	using System.Windows;
	using System.Windows.Data;

	using Dispatcher.Controls;
	using Dispatcher.Controls.Buttons;
	using Dispatcher.Context;
	using Dispatcher.Helpers;

	using Interfaces.Language;

	using Newtonsoft.Json;

	using Garvifen.Common.BusinessObjects.Tickets.UZ;
	using Garvifen.Common.BusinessObjects.Validation;

	/// <summary>
	/// Логика взаимодействия для TrainSelect.xaml
	/// </summary>
	public partial class TicketsUASelectTrainClass
	{
		private TrainSelectVM viewModel;

		public TicketsUASelectTrainClass()
		{
			InitializeComponent();
		}

		#region [ - Methods - ]

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			// The same instance is kept in viewModel so the scroll handlers act on the object the
			// bindings read.
			DataContext = this.viewModel = VariableCachedData.ModelFor<TrainSelectVM>();
		}

		public override void ValidationChanged(ValidationResult result)
		{
			// Info and Warn both count as a failed check, Ok moves on to seat selection, and any
			// other status leaves the page as it is.
			switch (result.Status)
			{
				case ValidationStatus.Info:
				case ValidationStatus.Warn:
					UIDispatcher.ShowValidationFailedMessage();
					break;

				case ValidationStatus.Completed:
					UIDispatcher.LoadPage("TicketsUA/SeatSelect");
					break;
			}
		}

		private void BackClick(object sender, RoutedEventArgs e)
		{
			// The cached model is invalidated before leaving, so this view model's selection and
			// offset are not passed on by a later ModelFor call.
			VariableCachedData.InvalidateCache<TrainSelectVM>();

			UIDispatcher.LoadPage("TicketsUA/TicketsUA_Enter_1");
		}

		private void ScrollDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.viewModel.ScrollDown();
		}

		private void ScrollUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.viewModel.ScrollUp();
		}

		#endregion
	}

	internal class TrainSelectVM : PageVM
	{
		#region [ - Propertys - ]

		public Train[] Trains
		{
			get
			{
				// The list is deserialized on first read and kept afterwards, so CurrentItems and
				// CanScrollDown reuse the same array.
				if (trains == null)
				{
					string json = Variables.ValueFor<string>("trains_list_json");
					trains = JsonConvert.DeserializeObject<Train[]>(json);
				}
				return trains;
			}
		}

		public Train SelectedTrain
		{
			get
			{
				return selectedTrain;
			}
			set
			{
				// train_number is written on every set, even when the same train is picked again,
				// while HasSelectedTrain only ever becomes true here and is never cleared in this
				// class.
				UserVariables["train_number"] = value.Name;

				if (selectedTrain != value)
				{
					selectedTrain = value;
					HasSelectedTrain = true;
					NotifyPropertyChanged("SelectedTrain");
				}
			}
		}

		public bool HasSelectedTrain
		{
			get
			{
				return hasSelectedTrain;
			}
			set
			{
				if (hasSelectedTrain != value)
				{
					hasSelectedTrain = value;
					NotifyPropertyChanged("HasSelectedTrain");
				}
			}
		}

		public System.Collections.Generic.IEnumerable<Train> CurrentItems
		{
			get
			{
				// Returns a window of at most VisibleItemCount trains starting at the offset: with
				// 10 trains and offset 2 this gives the trains at indexes 2 to 7.
				return Trains.Skip(ItemOffset).Take(VisibleItemCount);
			}
		}

		private int ItemOffset
		{
			get
			{
				return itemOffset;
			}
			set
			{
				itemOffset = value;
				// CurrentItems and both scroll flags are computed from the offset, so each change
				// announces all three for the list and arrows to refresh.
				NotifyPropertyChanged("CurrentItems");
				NotifyPropertyChanged("CanScrollDown");
				NotifyPropertyChanged("CanScrollUp");
			}
		}

		public bool CanScrollDown
		{
			get
			{
				// True while trains remain below the window: with 10 trains, offset 3 gives 3 + 6
				// = 9 < 10, so true, while offset 4 gives 10, so false.
				return itemOffset + VisibleItemCount < Trains.Length;
			}
		}

		public bool CanScrollUp
		{
			get
			{
				return itemOffset > 0;
			}
		}

		private Train[] trains;

		private Train selectedTrain;

		private bool hasSelectedTrain;

		private const int VisibleItemCount = 6;

		private int itemOffset;

		/// <summary>
		/// Each call shifts the visible window by exactly one train.
		/// </summary>
		public void ScrollUp()
		{
			ItemOffset -= 1;
		}

		public void ScrollDown()
		{
			ItemOffset += 1;
		}

		#endregion
	}

	internal class TrainNameConverter : IValueConverter
	{
		private readonly string trainText;

		public TrainNameConverter()
		{
			// In the designer the language context is not used, so the label stays null.
			if (UIDispatcher.IsInDesignMode)
			{
				return;
			}

			this.trainText = ModuleContext.LanguageContext.Translate(1285);
		}

		public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
		{
			if (value is Train)
			{
				var selectedTrain = (Train)value;

				var nameString = new StringBuilder();
				// Builds two lines: the translated label with the train name, then "departure -
				// arrival".
				nameString.AppendFormat("{0} {1}\n", trainText, selectedTrain.Name);
				nameString.AppendFormat("{0} - {1}", selectedTrain.DepartureStation, selectedTrain.ArrivalStation);

				return nameString.ToString();
			}

			// Anything that is not a Train, null included, converts to null.
			return null;
		}

		public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}

	internal class TrainDescriptionConverter : IValueConverter
	{
		private readonly string departureText;

		private readonly string arrivalText;

		private readonly string timeInTravelText;

		private readonly string hourText;

		private readonly string minuteText;

		public TrainDescriptionConverter()
		{
			if (UIDispatcher.IsInDesignMode)
			{
				return;
			}

			ILanguageContext lang = ModuleContext.LanguageContext;
			this.departureText = lang.Translate(1286);
			this.arrivalText = lang.Translate(1287);
			this.timeInTravelText = lang.Translate(1288);
			this.hourText = lang.Translate(1289);
			this.minuteText = lang.Translate(1290);
		}

		public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
		{
			if (value is Train)
			{
				var selectedTrain = (Train)value;

				var descriptionText = new StringBuilder();
				// Builds three lines: departure date and station, arrival date and station, then
				// travel time. Hours is only the hours component of the TimeSpan, so 1 day 2 h 15
				// min shows as 2 and 15.
				descriptionText.AppendFormat("{0} {1} {2}\n", selectedTrain.DepartureDate, departureText, selectedTrain.DepartureStation);
				descriptionText.AppendFormat("{0} {1} {2}\n", selectedTrain.ArrivalDate, arrivalText, selectedTrain.ArrivalStation);
				descriptionText.AppendFormat(
					"{0} {1} {2} : {3} {4}",
					timeInTravelText,
					selectedTrain.TravelTimeTS.Hours,
					hourText,
					selectedTrain.TravelTimeTS.Minutes,
					minuteText);

				return descriptionText.ToString();
			}

			return null;
		}

		public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}

	internal class SelectedItemConverter : IMultiValueConverter
	{
		public object Convert(object[] values, System.Type targetType, object parameter, CultureInfo culture)
		{
			// Convert always yields null and ConvertBack always yields an empty array, whatever
			// the inputs.
			return null;
		}

		public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, CultureInfo culture)
		{
			return new object[] { };
		}
	}
}
