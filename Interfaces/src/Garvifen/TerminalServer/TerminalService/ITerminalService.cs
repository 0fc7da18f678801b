/*
 * WCF contract through which the server issues kiosk certificates, either from a kiosk id and
 * certificate serial, from a kiosk id and public key, or from a generation argument object. Faults
 * arrive as TerminalServiceException.
 */
using System;
using System.ServiceModel;
using System.Collections.Generic;
using Garvifen.Common.BusinessObjects.Certificates;

namespace Garvifen.TerminalServer.TerminalService
{
    [ServiceContract(Namespace = "Garvifen.TerminalServer.TerminalService")]
    public interface ITerminalService : IDisposable
    {
        [OperationContract(Name = "GenerateNewCertificate")]
        [FaultContract(typeof(TerminalServiceException))]
        byte[] GenerateNewCertificate(int kioskId, string certSerial);

        /// <summary>
        /// Returns several named byte arrays rather than a single certificate.
        /// </summary>
        [OperationContract(Name = "GenerateNewSignedCertificate")]
        [FaultContract(typeof(TerminalServiceException))]
        Dictionary<string, byte[]> GenerateNewSignedCertificate(int kioskId, byte[] publicKey);

        /// <summary>
        /// Same signature as IUpdatesService.GenerateCertificate, but faults as
        /// TerminalServiceException instead.
        /// </summary>
        [OperationContract(Name = "GenerateCertificate")]
        [FaultContract(typeof(TerminalServiceException))]
        byte[] GenerateCertificate(CertificateGenerationArgs args);
    }
}
