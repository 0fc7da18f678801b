/*
 * A channel that presents the terminal certificate as its client credential.
 */
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;

namespace Network.ServiceClients.Base
{
    public class CertificateWcfClient<T> : WcfClientBase<T> where T : class
    {
        public CertificateWcfClient(EndpointAddress address, X509Certificate2 certificate)
            : base(address, HttpClientCredentialType.Certificate, credentials => credentials.ClientCertificate.Certificate = certificate)
        {
        }
    }
}
