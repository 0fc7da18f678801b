/*
 * Holds one route entry as a numeric ID paired with text.
 */
namespace Dispatcher.Xaml.TicketsUA
{
	#region Using Directives

	#endregion

	public class TicketsRoute
	{
		public int ID { get; set; }
		
		public string Value { get; set; }
	}
}
