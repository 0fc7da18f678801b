/*
 * Exception a printer module raises with a StatusCode fixed at construction. The second
 * constructor also keeps a causing exception.
 */
using System;
using Interfaces.Printers.Enum;

namespace Interfaces.Printers
{
    public class PrinterException : Exception
    {
        private readonly StatusCode statusCode;

        /// <summary>
        /// The cause is kept here, not in InnerException, because neither constructor passes
        /// anything to the base Exception.
        /// </summary>
        public Exception Exception { get; set; }

        public PrinterException(StatusCode code)
        {
            statusCode = code;
        }

        public PrinterException(StatusCode code, Exception exception)
            : this(code)
        {
            Exception = exception;
        }

        public StatusCode StatusCode
        {
            get
            {
                return statusCode;
            }
        }
    }
}
