/*
 * Provides a command that marks one client service as the delivery, after clearing delivery on the
 * manager and dropping the service's entered amount.
 */
using System.Windows.Input;
using Dispatcher.Context;
using Dispatcher.Controls.Commands;
using Interfaces.ClientService;

namespace Dispatcher.Commands
{
    public class MultipleServicesCommands
    {
        #region

        public static readonly ICommand SelectDelivery = new RelayCommand((o) =>
        {
            var service = o as IClientService;
            if (service == null) return;

            ModuleContext.ClientServiceManager.ClearDelivery();

            service.UserMoneyInput = null;
            service.IsDelivery = true;
        });

        #endregion
    }
}
