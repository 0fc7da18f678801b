/*
 * The terminal's client certificate. The server issues it as a PFX, protected with the kiosk id,
 * whose subject is CN=<terminal id>; it is kept in the local machine's personal store. Its serial
 * number keys the local database and its id marks payments, cassettes and kiosk locks.
 */
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Garvifen.Terminal.Modules
{
    public static class Certificates
    {
        /// <summary>
        /// Сертификат терминала, или null, если терминал ещё не зарегистрирован
        /// </summary>
        public static X509Certificate2 Current
        {
            get { return GetTerminalCertificate(); }
        }

        /// <summary>
        /// Идентификатор терминала из его сертификата, 0 без сертификата
        /// </summary>
        public static int TerminalID
        {
            get { return GetTerminalID(null); }
        }

        /// <summary>
        /// The newest certificate of the store whose subject names a terminal id, or null.
        /// </summary>
        public static X509Certificate2 GetTerminalCertificate()
        {
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                return store.Certificates.Cast<X509Certificate2>().Where(c => IdOf(c) > 0)
                    .OrderByDescending(c => c.NotBefore).FirstOrDefault();
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// The terminal id the certificate names; null stands for the terminal's own certificate.
        /// 0 when there is none.
        /// </summary>
        public static int GetTerminalID(X509Certificate2 cert)
        {
            cert = cert ?? GetTerminalCertificate();
            return cert == null ? 0 : IdOf(cert);
        }

        /// <summary>
        /// Puts a newly issued certificate, with its private key, into the store in place of the
        /// terminal's earlier ones, and returns it.
        /// </summary>
        public static X509Certificate2 ImportFromPFX(byte[] data, string kioskId)
        {
            var certificate = new X509Certificate2(data, kioskId,
                X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            try
            {
                foreach (var old in store.Certificates.Cast<X509Certificate2>().Where(c => IdOf(c) > 0).ToList())
                    store.Remove(old);
                store.Add(certificate);
            }
            finally
            {
                store.Close();
            }
            return certificate;
        }

        private static int IdOf(X509Certificate2 cert)
        {
            int id;
            return int.TryParse(cert.GetNameInfo(X509NameType.SimpleName, false), out id) ? id : 0;
        }
    }
}
