/*
 * An unlock event that adds a duration in minutes and the time until which it lasts.
 */
using System;

namespace Interfaces.Authorizer
{
    public interface IUnlock : IAuthorizeEvent
    {
        /// <summary>
        /// Получить время блокировки в минутах.
        /// </summary>
        int DurationInMinutes { get; }
        /// <summary>
        /// Получить момент, до которого раззблокируется мобильный информер.
        /// </summary>
        DateTime TimeUnlockedTo { get; }
    }
}
