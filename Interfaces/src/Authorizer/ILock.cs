/*
 * A lock event that adds the number of failed logins that led to it and the time until which it
 * lasts.
 */
using System;

namespace Interfaces.Authorizer
{
    public interface ILock : IAuthorizeEvent
    {
        /// <summary>
        /// Получить количество прошедших попыток неуспешного входа.
        /// </summary>
        int LockNumber { get; }
        /// <summary>
        /// Получить время, до которого блокируется мобильный информер.
        /// </summary>
        DateTime TimeLockedTo { get; }
    }
}
