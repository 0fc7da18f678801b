/*
 * Read-only row counts for the kiosk's locally stored reference data.
 */
namespace Interfaces.DB
{
    public interface IDBTerminalDataProvider
    {
        int ServicesCount { get; }
        int LanguagesCount { get; }
        int ServiceUsersCount { get; }
        int KioskPropertiesCount { get; }
        int PlayListFilesCount { get; }
        /// <summary>
        /// AddressesCount is the only long here; the other counts are int.
        /// </summary>
        long AddressesCount { get; }

        int SurveyQuestionCount { get; }
    }
}
