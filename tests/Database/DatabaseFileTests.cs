// The database file itself: made from the shipped schema on first start, keyed with the terminal
// certificate's key, re-keyed for a new certificate, recreated when it does not open, upgraded from
// an older version.
using System.Data.SQLite;
using System.IO;
using System.Text;
using Garvifen.Terminal.Modules;
using Interfaces.DB.Enums;
using Interfaces.Exceptions;
using Interfaces.Event;
using Xunit;

namespace Tests.Database
{
    public class DatabaseFileTests : DatabaseTest
    {
        public DatabaseFileTests() : base(false)
        {
        }

        private static bool OpensWith(string key)
        {
            try
            {
                using (var connection = new SQLiteConnection("Data Source=" + FileName + ";FailIfMissing=True;Password=" + key))
                {
                    connection.Open();
                    using (var command = new SQLiteCommand("SELECT value FROM CONFIG WHERE key = 'dbVersion'", connection))
                        return (string)command.ExecuteScalar() == "42";
                }
            }
            catch (SQLiteException)
            {
                return false;
            }
        }

        [Fact]
        public void WithoutCertificateANewKioskGetsAnUnkeyedDatabaseOfTheCurrentVersion()
        {
            Db = new TerminalDbLayer();

            Assert.False(Db.HasError);
            Assert.True(Db.Exists);
            Assert.Equal(42, Db.DbVersion);
            Assert.True(OpensWith(""));
            Assert.Equal("SQLite format 3\0", Encoding.ASCII.GetString(File.ReadAllBytes(FileName), 0, 16));
            Assert.Equal(1, Db.GetLanguageId("Ukrainian"));
            Assert.Contains(Db.EventLogs, e => e.EventID == (int)EventCode.DataBaseIsInitialized);
            Db.TestConnection();
            Assert.Equal(0, Certificates.TerminalID);
        }

        [Fact]
        public void ACertificateKeysTheFileAndANewCertificateReKeysIt()
        {
            Db = new TerminalDbLayer();
            Db.UpdateKioskProperty("Address", "Main street");
            Db.Uninitialize();

            var first = ImportCertificate(4321);
            Assert.Equal(4321, Certificates.TerminalID);
            Assert.Equal(first.SerialNumber, Certificates.Current.SerialNumber);
            Db = new TerminalDbLayer();
            var firstKey = AESCrypto.AES.GetEncryptDatabaseKey(first.SerialNumber);
            Assert.False(Db.HasError);
            Assert.True(OpensWith(firstKey));
            Assert.False(OpensWith(""));
            Assert.Equal("Main street", Db.GetKioskProperty("Address"));

            var second = ImportCertificate(4321);
            Assert.Equal(second.SerialNumber, Certificates.GetTerminalCertificate().SerialNumber);
            Db.ChangePassword(second);
            Assert.Equal("Main street", Db.GetKioskProperty("Address"));
            Assert.True(OpensWith(AESCrypto.AES.GetEncryptDatabaseKey(second.SerialNumber)));
            Assert.False(OpensWith(firstKey));

            Db.ChangePassword(second.SerialNumber.ToLowerInvariant(), first);
            Assert.True(OpensWith(firstKey));

            // A serial whose key does not open the file fails the change.
            Assert.Throws<SqliteCryptoExeption>(() => Db.ChangePassword(second.SerialNumber, first));
        }

        [Fact]
        public void AFileThatTheKeyDoesNotOpenIsKeptAsBackupAndRecreated()
        {
            Db = new TerminalDbLayer();
            Db.UpdateKioskProperty("Address", "Main street");
            Db.ChangePassword(ImportCertificate(77));
            Db.Uninitialize();

            var certificate = ImportCertificate(77);
            Db = new TerminalDbLayer();

            Assert.True(File.Exists(FileName + ".bak"));
            Assert.True(OpensWith(AESCrypto.AES.GetEncryptDatabaseKey(certificate.SerialNumber)));
            Assert.Equal("", Db.GetKioskProperty("Address"));
            Db.UpdateKioskProperty("Address", "New street");

            Db.Recreate();
            Assert.Equal("", Db.GetKioskProperty("Address"));
            Assert.True(Db.IsInitialized);
        }

        [Fact]
        public void AnOlderFileIsUpgradedToTheCurrentVersion()
        {
            Db = new TerminalDbLayer();
            Db.ExecuteOtherQuery("UPDATE CONFIG SET value = '39' WHERE key = 'dbVersion'");

            int oldVersion, newVersion;
            Db.UpdateDbStructure(out oldVersion, out newVersion);

            Assert.Equal(39, oldVersion);
            Assert.Equal(42, newVersion);
            Assert.Equal(42, Db.DbVersion);
        }

        [Fact]
        public void ADatabaseOfAnotherTerminalIsNotCompatible()
        {
            Db = new TerminalDbLayer();
            Db.OpenCassette(1000, 7);
            Assert.True(Db.CheckForCompatibility(7));
            Assert.False(Db.CheckForCompatibility(8));

            Db.UpdateKioskProperty(KioskPropertyKeys.KioskID.ToString(), "9");
            Assert.False(Db.CheckForCompatibility(7));
        }
    }
}
