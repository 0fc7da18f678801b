/*
 * Signs with the private key of the terminal certificate: the data are serialized, hashed with
 * SHA-1 (the hash every Windows key container signs) and signed with RSA (PKCS #1 v1.5), so
 * anyone holding the certificate can verify the signature. A terminal without a certificate
 * cannot sign.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using DigitalSignatureProvider.Interfaces;
using Garvifen.Terminal.Modules;

namespace DigitalSignatureProvider
{
    public class GarvifenSignatureProvider : IDigitalSignatureProvider
    {
        private readonly IBinarySerializer binarySerializer;

        public GarvifenSignatureProvider(IBinarySerializer binarySerializer)
        {
            this.binarySerializer = binarySerializer;
        }

        public byte[] Sign(string data)
        {
            var certificate = Certificates.GetTerminalCertificate();
            if (certificate == null || !certificate.HasPrivateKey)
            {
                throw new InvalidOperationException("Нет сертификата терминала для подписи");
            }
            using (var key = certificate.GetRSAPrivateKey())
            {
                return key.SignData(binarySerializer.Serialize(data), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
            }
        }
    }
}
