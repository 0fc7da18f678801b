/*
 * Holds two fixed paging layouts for service lists: 20 items in 5 columns (4 rows) for the single
 * view, and 16 items in 4 columns (4 rows) for the multiple view, both with 9 display groups. The
 * same instances are returned on every read, so any change made to them is seen everywhere.
 */
using Dispatcher.PageContext;

namespace Dispatcher.Context
{
	public static class ServiceContext
	{
		private static readonly ServicesPageContext ServicePageContext = new ServicesPageContext
			{
				PageSize = 20,
				ColumnCount = 5,
				DisplayGroupCount = 9
			};

		private static readonly ServicesPageContext MultipleServicePageContext = new ServicesPageContext
			{
				PageSize = 16,
				ColumnCount = 4,
				DisplayGroupCount = 9
			};

		public static ServicesPageContext ServicesContext
		{
			get
			{
				return ServicePageContext;
			}
		}

		public static ServicesPageContext MultipleServicesContext
		{
			get
			{
				return MultipleServicePageContext;
			}
		}
	}
}
