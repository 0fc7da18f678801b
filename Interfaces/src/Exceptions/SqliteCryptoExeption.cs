/*
 * Exception type with the three standard constructors. It adds no data beyond the message and
 * inner exception.
 */
using System;

namespace Interfaces.Exceptions
{
    public class SqliteCryptoExeption : Exception
    {

        public SqliteCryptoExeption()
        {
        }

        public SqliteCryptoExeption(string message) : base(message)
        {
        }

        public SqliteCryptoExeption(string message, Exception inner) : base(message, inner)
        {
        }

    }
}
