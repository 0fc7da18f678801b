/*
 * Looks up a bank name for a code through the payments service, which it gets from a connection
 * manager resolved lazily, and logs the request and the reply; on any failure it puts an error
 * text in the out name and returns false.
 */
using System;
using Interfaces;
using log4net;
using Garvifen.TerminalServer.PaymentsService;
using SettingsConfig;
using Utilities;
using Interfaces.Modules;

namespace BNCController
{
    class BNCController : IBNCController
    {
        private readonly ILog logger = LogManager.GetLogger("BNCController");
        private IConnectionManager connectionManager;

        protected IConnectionManager ConnectionManager
        {
            // Resolved on first use and cached, so every later call reuses the same manager.
            get { return connectionManager ?? (connectionManager = DependencyManager.Resolve<IConnectionManager>()); }
        }

        /// <summary>
        /// The out name is assigned on every path, with either the reply or an error text, so
        /// callers must check the return value before trusting it.
        /// </summary>
        public bool GetBankNameByMFO(string info, out string bankName)
        {
            logger.DebugFormat("Получение название банка по МФО. МФО = {0}", info);
            try
            {
                // A new service proxy is taken per call and disposed when the block exits,
                // including after the return.
                using (var service = ConnectionManager.PaymentsService)
                {
                    bankName = service.GetBankNameByMfo(info);
                    logger.DebugFormat("Процедура получения названия банка по МФО завершена. Получен ответ = {0}", bankName);
                    return true;
                }
            }
            catch (System.ServiceModel.FaultException<PaymentsServiceException> ex)
            {
                // Service-declared faults are logged only at debug level, along with the
                // configured service URL.
                bankName = "Ошибка при получении названия банка";
                logger.DebugFormat("Получен ответ с ошибкой = {0}. ServiceUrl={1}.",
                    ex.Detail.Message, DependencyManager.Resolve<Settings>().NetworkSettings.PaymentsServiceURL);
                return false;
            }
            catch (Exception ex)
            {
                // Any other exception is logged as an error, together with the exception itself.
                logger.Error(string.Format("Получен ответ с ошибкой = {0}. ", ex.Message), ex);
                bankName = "Ошибка при полученнии названия банка";
                return false;
            }
        }
    }
}
