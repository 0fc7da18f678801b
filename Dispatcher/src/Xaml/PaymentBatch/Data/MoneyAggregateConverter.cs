/*
 * Sums money fields over the selected services in a bound list, choosing the field by the
 * converter parameter. Input that is not a service list, or a parameter it does not know, gives
 * decimal zero.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Interfaces.ClientService;

namespace Dispatcher.Xaml.PaymentBatch.Data
{
	public class MoneyAggregateConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var list = value as IEnumerable<IClientService>;
			// A null parameter becomes an empty string, which matches no case and so returns zero.
			var type = (parameter ?? string.Empty).ToString();
			if (list != null) {
				switch (type) {
					case "UserMoneyInput":
						// Missing amounts are counted as 0.
						return list.Where(o => o.IsUserSelected).Sum(o => o.UserMoneyInput.GetValueOrDefault());
					case "UserMoneyCash":
						return list.Where(o => o.IsUserSelected).Sum(o => o.UserMoneyCash.GetValueOrDefault());
					case "Commission":
						var clientServices = list.ToList();
						var moneyInput = clientServices.Where(o => o.IsUserSelected).Sum(o => o.UserMoneyInput.GetValueOrDefault());
						var moneyCash = clientServices.Where(o => o.IsUserSelected).Sum(o => o.UserMoneyCash.GetValueOrDefault());
						// For example, cash totalling 105 against input totalling 100 gives 5.
						return moneyCash - moneyInput;
				}
			}
			return decimal.Zero;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
