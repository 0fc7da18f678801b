/*
 * Controls the local database itself: creation, recreation, structure upgrades, vacuuming,
 * connection tests, error state, and certificate-based password changes.
 */
using System.Security.Cryptography.X509Certificates;

namespace Interfaces.DB
{
    public interface IDBManager : IInitializable
    {
        void Vacuum();

        bool Exists { get; }

        int DbVersion { get; }

        bool HasError { get; set; }
        string ErrorMessage { get; set; }

        void Create();

        void Recreate(bool withoutCert = false);

        void TestConnection();

        void ChangePassword(X509Certificate2 cert);

        /// <summary>
        /// Both the version found and the version reached come back through out parameters.
        /// </summary>
        void UpdateDbStructure(out int oldVersion, out int newVersion);

        bool CheckForCompatibility(int terminalId);

        string ConnectionString { get; }
        bool DbExists();
        void ChangePassword(string certSerialNumber, X509Certificate2 cert);
    }
}
