/*
 * Offers static commands that open the change-selection box, load a service by its identity, open
 * a service button by numeric ID, and show the services page. Loading by identity is enabled only
 * when the service manager knows that identity, and a load that still fails throws rather than
 * logging.
 */
using System;
using System.Windows;
using Dispatcher.Context;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using log4net;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Commands
{
    /// <summary>
    /// Команды для работы с услугами.
    /// </summary>
    public static class ServiceCommands
    {
        #region Поля

        private static readonly ILog Logger = LogManager.GetLogger("ServiceCommands");

        #endregion

        #region Команды

        /// <summary>
        /// Загрузить окно выбора сдачи.
        /// </summary>
        public static RelayCommand LoadChangeSelectorWindowCommand = new RelayCommand(
            o =>
            {
                Logger.Debug("Показ окна выбора сдачи");
                UIDispatcher.ShowMessageBox(new MessageBoxes.ChangeServiceSelection(), 30);
            });

        /// <summary>
        /// Загрузить сервис.
        /// </summary>
        /// <param name="identity">Идентификатор сервиса.</param>
        public static RelayCommand LoadServiceByIdentityCommand = new RelayCommand(
            o =>
                {
                    if (o == null)
                    {
                        Logger.ErrorFormat("Не найдена страница для загрузки");
                        return;
                    }

                    var identity = o.ToString();
                    // A false result from LoadServiceByIdentity throws InvalidOperationException
                    // naming the identity, so the failure reaches the command's caller instead of
                    // being logged.
                    if (!ModuleContext.ClientServiceContext.LoadServiceByIdentity(identity))
                        throw new InvalidOperationException("Не удалось загрузить страницу " + identity);
                },
            o =>
            {
                var identity = o.SafeString();
                var serviceManager = DBContext.ServiceManager;

                // All three conditions must hold: a non-empty identity, a registered service
                // manager, and a service with that identity in it.
                return !string.IsNullOrEmpty(identity) && serviceManager != null && serviceManager.HasServiceWithIdentity(identity);
            });

        /// <summary>
        /// Открыть кнопку с заданным идентификатором.
        /// </summary>
        /// <param name="o">Идентификатор кнопки.</param>
        public static RelayCommand OpenButtonViewCommand = new RelayCommand(o =>
        {
            int buttonId;
            // The parameter text must parse as an int; for example, "42" opens button 42, while
            // non-numeric text only logs an error.
            if (int.TryParse(o.SafeString(), out buttonId))
                ModuleContext.ClientServiceContext.LoadServiceButton(buttonId);
            else
                Logger.ErrorFormat("Не удалось открыть кнопку с ID = {0}", o);
        });

        /// <summary>
        /// Открыть страницу со списком услуг.
        /// </summary>
        public static RelayCommand LoadServicesPageCommand = new RelayCommand(o => UIDispatcher.LoadServicesPage());

        #endregion
    }
}
