/*
 * Contract for cash collection at the kiosk: running a collection by a user on site or by a
 * superior remotely, printing the collection receipt with or without a specific cassette id, and
 * producing the receipt text. Each operation reports its outcome as a bool, so callers must check
 * the return value. PerformEncash prints the receipt by default; passing false for
 * printEncashmentCheck skips printing, which PrintEncashCheck can then do separately. In every
 * signature the user arguments come in the order userId, userName, userLogin, and positional calls
 * must follow that order.
 */
namespace Interfaces
{
    /// <summary>
    /// Выполнение инкассации.
    /// </summary>
    public interface IEncashmentManager
    {
        /// <summary>
        /// Выполнить инкассацию, произведенную начальником.
        /// </summary>
        /// <param name="userId">Id начальника.</param>
        /// <returns>True - успех, False - провал.</returns>
        bool PerformRemoteEncash(int userId);

        /// <summary>
        /// Выполнить инкассацию.
        /// </summary>
        /// <param name="userId">Id пользователя, выполнившего инкассацию.</param>
        /// <param name="userLogin">Логин пользователя, выполнившего инкассацию.</param>
        /// <param name="userName">Имя пользователя, выполнившего инкассацию.</param>
        /// <param name="encashWithoutCassette">Инкассация без кассеты.</param>
        /// <param name="printEncashmentCheck">Выполнить печать чека инкассации.</param>
        /// <returns>True - успех, False - провал.</returns>
        bool PerformEncash(int userId, string userName, string userLogin, bool encashWithoutCassette, bool printEncashmentCheck = true);
        /// <summary>
        /// Takes the cassette id as a long, as the cassette overload of PrintEncashCheck does,
        /// along with the same user id, name and login. It returns the receipt as a string instead
        /// of printing it.
        /// </summary>
        string GetEncashCheckForEmail(long cassetteId, int userId, string userName, string userLogin);
        /// <summary>
        /// Распечатать чек инкассации.
        /// </summary>
        /// <param name="userId">Id пользователя, выполнившего инкассацию.</param>
        /// <param name="userLogin">Логин пользователя, выполнившего инкассацию.</param>
        /// <param name="userName">Имя пользователя, выполнившего инкассацию.</param>
        /// <returns>True - печать чека выполнена успешно, False - печать чека провалилась.</returns>
        bool PrintEncashCheck(int userId, string userName, string userLogin);

        /// <summary>
        /// Распечатать чек инкассации конкретной кассеты.
        /// </summary>
        /// <param name="userId">Id пользователя, выполнившего инкассацию.</param>
        /// <param name="userLogin">Логин пользователя, выполнившего инкассацию.</param>
        /// <param name="userName">Имя пользователя, выполнившего инкассацию.</param>
        /// <param name="cassetteId">Id кассеты для печати.</param>
        /// <returns>True - печать чека выполнена успешно, False - печать чека провалилась.</returns>
        bool PrintEncashCheck(int userId, string userName, string userLogin, long cassetteId);

    }
}
