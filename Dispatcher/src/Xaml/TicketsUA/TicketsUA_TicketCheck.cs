/*
 * Plain display records for the ticket screens: a train row, a car-type row that carries its cars,
 * and a car row. Nearly every value is kept as preformatted text.
 */
using System.Collections.Generic;

namespace Dispatcher.Xaml.TicketsUA
{
	#region Using Directives

	#endregion

	public class TicketsUA_Train
	{
		public string Number { get; set; }
		public string DepartureStation { get; set; }
		public string ArrivalStation { get; set; }
		public string Departure { get; set; }
		public string Arrival { get; set; }
		public string TravelTime { get; set; }
		public string TrainName { get; set; }
		public string TrainTime { get; set; }
		public int Index { get; set; }
	}

	public class TicketsUA_TrainType
	{

		public string TypeName { get; set; }
		public string TypeNameDisplay { get; set; }
		public string Amount { get; set; }
		public string AmountDisplay { get; set; }
		public string Seats { get; set; }
		public int Index { get; set; }

		/// <summary>
		/// A field, not a property, initialized to an empty list so a new type row starts with no
		/// cars rather than null.
		/// </summary>
		public List<TicketsUA_Cars> Cars = new List<TicketsUA_Cars>();
	}

	public class TicketsUA_Cars
	{
		public string Id { get; set; }
		public string TypeName { get; set; }
		public string Number { get; set; }
		public string Seats { get; set; }
		public string TrainNumber { get; set; }
	}

}
