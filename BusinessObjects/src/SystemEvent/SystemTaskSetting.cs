/*
 * A value-type schedule entry for a system event, holding its type, start type, begin and end
 * times, enabled flag and options text.
 */
using System;

namespace Garvifen.Common.BusinessObjects.SystemEvent
{
	public struct SystemTaskSetting
	{
		/// <summary>
		/// Тип события
		/// </summary>
		public SystemEventType EventType { get; set; }
		public SystemEventStartType EventStartType { get; set; }
		public double BeginTime { get; set; }
		public double EndTime { get; set; }
		public bool IsEnabled { get; set; }
		public string Options { get; set; }
		/// <summary>
		/// Uses none of the struct's fields; 90 gives 1 h 30 min.
		/// </summary>
		public TimeSpan ToTimeSpan(int minutes)
		{
			return TimeSpan.FromMinutes(minutes);
		}
	}
}
