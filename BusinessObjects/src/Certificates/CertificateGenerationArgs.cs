/*
 * What the kiosk sends to get a new terminal certificate: its id, the user asking, the serial of
 * the certificate it replaces and the serials that tie it to its hardware.
 */
using System.Runtime.Serialization;

namespace Garvifen.Common.BusinessObjects.Certificates
{
    [DataContract(Name = "CertificateGenerationArgs", Namespace = "")]
    public class CertificateGenerationArgs
    {
        [DataMember] public int KioskID { get; set; }
        [DataMember] public int UserID { get; set; }
        [DataMember] public string CertificateSerial { get; set; }
        [DataMember] public string HddSerialNumber { get; set; }
        [DataMember] public string WindowsSerial { get; set; }
        [DataMember] public string BillAcceptorSerialNumber { get; set; }
    }
}
