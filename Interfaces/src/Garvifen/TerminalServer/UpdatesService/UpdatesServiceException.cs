/*
 * WCF data contract for a fault from the updates server. Only Message is serialized, and the
 * parameterless constructor fills it with a default Russian error text.
 */
using System.Runtime.Serialization;

namespace Garvifen.TerminalServer.UpdatesService
{
    [DataContract]
    public class UpdatesServiceException
    {
        public UpdatesServiceException()
        {
            Message = "Ошибка на стороне сервера обновлений";
        }

        public UpdatesServiceException(string message)
        {
            Message = message;
        }

        [DataMember]
        public string Message { get; set; }
    }
}
