/*
 * Login gate with lockout. Login runs the given action after a successful login, failed attempts
 * are counted, and LockStarted and LockReleased mark the start and end of a lock whose end time is
 * BlockedTo.
 */
using System;

namespace Interfaces.Authorizer
{
    public interface IAuthorizer
    {
        event EventHandler LockStarted;
        event EventHandler LockReleased;

        /// <summary>
        /// Получить состояние, в котором находится мобильный информер. True - разблокирован, False - заблокирован.
        /// </summary>
        bool IsUnlocked { get; }

        /// <summary>
        /// Выполнить вход в мобильный информер.
        /// </summary>
        /// <param name="action">Действие, выполняемое после успешного входа.</param>
        bool Login(Func<bool> action);

        /// <summary>
        /// Получить время, до которого кеш заблокирована.
        /// </summary>
        DateTime BlockedTo { get; }

        bool IsLoginLocked();
        int GetFailedAttempts();
    }
}
