/*
 * The kiosk's client of the terminal server's certificate service, signed in with a login and
 * password.
 * Each call goes to the channel of the first address that accepted a connection.
 */
using System;
using System.Collections.Generic;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Certificates;
using Garvifen.TerminalServer.TerminalService;
using Network.ServiceClients.Base;

namespace Network.ServiceClients
{
    public class TerminalServiceClient : MultiAddressTerminalDbClient<ITerminalService>, ITerminalService
    {
        public TerminalServiceClient(string reserveUrl, string login, string password)
            : base(ServiceTypes.TerminalService, new Uri(reserveUrl), login, password)
        {
        }

        public byte[] GenerateNewCertificate(int kioskId, string certSerial)
        {
            return Client.GenerateNewCertificate(kioskId, certSerial);
        }

        public Dictionary<string, byte[]> GenerateNewSignedCertificate(int kioskId, byte[] publicKey)
        {
            return Client.GenerateNewSignedCertificate(kioskId, publicKey);
        }

        public byte[] GenerateCertificate(CertificateGenerationArgs args)
        {
            return Client.GenerateCertificate(args);
        }
    }
}
