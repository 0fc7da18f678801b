/*
 * Common shape of login lock and unlock events: when each occurred and whether it is still in
 * effect.
 */
using System;

namespace Interfaces.Authorizer
{
    public interface IAuthorizeEvent
    {
        /// <summary>
        /// Получить состояние, в котором находится событие. True - событие активно, False - событие закончилось.
        /// </summary>
        bool IsActive { get; }
        /// <summary>
        /// Получить время произошедшего события.
        /// </summary>
        DateTime TimeOccurred { get; }
    }
}
