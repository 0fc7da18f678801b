/*
 * Contract for the kiosk side of remote server control. It holds server-driven state, such as the
 * server message, the payment receiver state and whether payments are accepted, and it refreshes
 * the kiosk clock from the server. It raises one event for each kind of data the server updates.
 * As an IInitializable, it is started and stopped by priority along with other components.
 * CallEventsAsync decides whether these events are raised asynchronously, in which case handlers
 * may run off the UI thread.
 */
using System;
using System.ComponentModel;
using Interfaces.Event;
using Garvifen.Common.BusinessObjects;

namespace Interfaces
{
    public interface IRemoteController : IInitializable
    {
        string ServerMessage { get; set; }

        /// <summary>
        /// Получить или задать состояние приема/выдачи денег.
        /// </summary>
        int PaymentReceiverState { get; set; }

        /// <summary>
        /// Получить включен ли процесс приема платежей
        /// </summary>
        bool ReceivePaymentsEnabled { get; }

        /// <summary>
        /// Вызвать события асинхронно.
        /// </summary>
        bool CallEventsAsync { get; set; }

        /// <summary>
        /// Загрузить время с сервера и обновить время у киоска.
        /// </summary>
        void UpdateTime();

        /// <summary>
        /// Загрузить время с сервера синхронно и обновить время у киоска.
        /// </summary>
        void SyncUpdateTime(RunWorkerCompletedEventHandler callback);

        /// <summary>
        /// Отменить один вызов методу MakeLongPolling.
        /// </summary>
        void ForceCommandFetch();

        #region menu events

        event EventHandler DisableReceivePayments;

        event EventHandler EnableReceivePayments;

        event EventHandler KioskPropertiesUpdated;

        event EventHandler PlayListUpdated;

        /// <summary>
        /// The only event here with its own data: ServiceUpdateEventArgs tells handlers whether a
        /// full update is needed.
        /// </summary>
        event EventHandler<ServiceUpdateEventArgs> ServicesUpdated;

        event EventHandler ButtonsInfoUpdated;

        event EventHandler ButtonsTypeUpdated;

        event EventHandler UsersUpdated;

        event EventHandler LanguagesUpdated;

        event EventHandler StatisticsTypeUpdated;

        event EventHandler ServiceParamsUpdated;
        #endregion
    }
}
