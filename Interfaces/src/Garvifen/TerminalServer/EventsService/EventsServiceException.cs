/*
 * WCF data contract for a fault from the events server. Only Message is serialized, and an
 * instance created without arguments carries a default Russian error text rather than null.
 */
using System.Runtime.Serialization;

namespace Garvifen.TerminalServer.EventsService
{
    [DataContract]
    public class EventsServiceException
    {
        private string _message;

        #region Constructors

        public EventsServiceException()
        {
            _message = "Ошибка на стороне сервера технического мониторинга";
        }

        public EventsServiceException(string message)
        {
            _message = message;
        }
        #endregion

        #region Properties
        [DataMember]
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }
        #endregion
    }
}
