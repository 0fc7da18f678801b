/*
 * WCF data contract for a payments server fault. It serializes only Message, which defaults to a
 * Russian error text.
 */
using System.Runtime.Serialization;

namespace Garvifen.TerminalServer.PaymentsService
{
    [DataContract]
    public class PaymentsServiceException
    {
        public PaymentsServiceException()
        {
            Message = "Ошибка на стороне сервера приема платежей";
        }

        public PaymentsServiceException(string message)
        {
            Message = message;
        }

        [DataMember]
        public string Message { get; set; }
    }
}
