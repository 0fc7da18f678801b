/*
 * WCF data contract for a fault from the terminal server. Message, backed by a private field, is
 * the only serialized member, and the parameterless constructor sets a default Russian error text.
 */
using System.Runtime.Serialization;

namespace Garvifen.TerminalServer.TerminalService
{
    [DataContract]
    public class TerminalServiceException
    {
        private string message;

        #region Constructors

        public TerminalServiceException()
        {
            message = "Ошибка на стороне сервера терминалов";
        }

        public TerminalServiceException(string message)
        {
            this.message = message;
        }
        #endregion

        #region Properties
        [DataMember]
        public string Message
        {
            get { return message; }
            set { message = value; }
        }
        #endregion
    }
}
