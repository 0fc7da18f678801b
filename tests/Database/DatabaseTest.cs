// What every database test starts from: no database file and no terminal certificate, the settings
// and the NCP context the layer resolves, and the layer the program makes on start. Afterwards the
// layer is stopped and its files, and any certificate a test put into the store, are removed. The
// file and the store are the machine's, so a test holds a lock that test runs of other checkouts
// on the same machine wait for.
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Garvifen.Terminal.Modules;
using Interfaces.ClientService;
using Moq;
using SettingsConfig;
using Utilities;
using Xunit;

namespace Tests.Database
{
    [CollectionDefinition("Database", DisableParallelization = true)]
    public class DatabaseCollection
    {
    }

    [Collection("Database")]
    public abstract class DatabaseTest : IDisposable
    {
        protected static readonly string Folder = Path.Combine(Path.GetPathRoot(Environment.SystemDirectory + Path.DirectorySeparatorChar), "Dispatcher", "Database");
        protected static readonly string FileName = Path.Combine(Folder, "terminaldb.db");
        private readonly FileStream machineLock = LockMachine();
        private readonly bool folderExisted = Directory.Exists(Folder);
        private X509Certificate2 certificate;
        private RSACryptoServiceProvider monoKey;
        internal TerminalDbLayer Db;

        protected DatabaseTest(bool open = true)
        {
            DependencyManager.RegisterDependency(new Settings());
            DependencyManager.RegisterDependency(Mock.Of<INCPContext>(c => c.NCPId == 5));
            DeleteFiles();
            if (open) Db = new TerminalDbLayer();
        }

        /// <summary>
        /// Puts a new terminal certificate into the store (ImportNewCertificate). Mono's store keeps
        /// only the certificate of what is added to it and gives the private key back from the
        /// machine key container named by the SHA-256 of the certificate's to-be-signed part, so
        /// under Mono withKey puts the key there too (Windows keeps it on import).
        /// </summary>
        protected X509Certificate2 ImportCertificate(int terminalId, bool withKey = false)
        {
            certificate = ImportNewCertificate(terminalId);
            if (withKey && Type.GetType("Mono.Runtime") != null)
            {
                var der = certificate.RawData;
                var start = Header(der, 0);
                var name = BitConverter.ToString(SHA256.Create().ComputeHash(der, start, Header(der, start) + Length(der, start))).Replace("-", "");
                monoKey = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = name, Flags = CspProviderFlags.UseMachineKeyStore });
                monoKey.ImportParameters(certificate.GetRSAPrivateKey().ExportParameters(true));
                monoKey.PersistKeyInCsp = true;
                // Mono hands the stored key to BoringSSL with its private exponent padded to the
                // modulus' length, and BoringSSL refuses the few keys whose exponent then starts
                // with a zero byte before one below 0x80: the store gives such a certificate back
                // without its key. It is made again with a new key.
                if (!Certificates.GetTerminalCertificate().HasPrivateKey)
                {
                    RemoveCertificate();
                    return ImportCertificate(terminalId, true);
                }
            }
            return certificate;
        }

        private static int Header(byte[] der, int at)
        {
            return der[at + 1] < 0x80 ? 2 : 2 + (der[at + 1] & 0x7F);
        }

        private static int Length(byte[] der, int at)
        {
            if (der[at + 1] < 0x80)
                return der[at + 1];
            var length = 0;
            for (var i = 0; i < (der[at + 1] & 0x7F); i++)
                length = length * 256 + der[at + 2 + i];
            return length;
        }

        /// <summary>
        /// Puts a self-signed terminal certificate, made by openssl as the server issues one (a PFX
        /// protected with the kiosk id), into the store through the program's import.
        /// </summary>
        internal static X509Certificate2 ImportNewCertificate(int terminalId)
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                OpenSsl(dir, "req -x509 -newkey rsa:2048 -keyout k.pem -out c.pem -days 2 -nodes -subj /CN=" + terminalId);
                OpenSsl(dir, "pkcs12 -export -inkey k.pem -in c.pem -out c.pfx -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 -passout pass:" + terminalId);
                return Certificates.ImportFromPFX(File.ReadAllBytes(Path.Combine(dir, "c.pfx")), terminalId.ToString());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        internal static void RemoveFromStore(X509Certificate2 certificate)
        {
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            foreach (var stored in store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false))
                store.Remove(stored);
            store.Close();
        }

        private static void OpenSsl(string dir, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo("openssl", arguments) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true }))
            {
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        internal static FileStream LockMachine()
        {
            var stream = new FileStream(Path.Combine(Path.GetTempPath(), "kiosk-database-tests.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            for (var tries = 0; ; tries++)
            {
                try
                {
                    stream.Lock(0, 1);
                    return stream;
                }
                catch (IOException) when (tries < 6000)
                {
                    Thread.Sleep(100);
                }
            }
        }

        private static void DeleteFiles()
        {
            File.Delete(FileName);
            File.Delete(FileName + ".bak");
        }

        public void Dispose()
        {
            Db?.Uninitialize();
            DeleteFiles();
            if (!folderExisted && Directory.Exists(Folder)) Directory.Delete(Folder);
            RemoveCertificate();
            machineLock.Dispose();
        }

        private void RemoveCertificate()
        {
            if (monoKey != null)
            {
                monoKey.PersistKeyInCsp = false;
                monoKey.Clear();
                monoKey = null;
            }
            if (certificate != null) RemoveFromStore(certificate);
        }
    }
}
