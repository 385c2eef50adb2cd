/*
 * Exception type that always needs a message, with or without an inner exception; it has no
 * parameterless constructor.
 */
using System;

namespace Prinerio.Storefront.Connector.InriverPmc
{
    public class InvalidModelException : Exception
    {
        public InvalidModelException(string message) : base(message)
        {
        }

        public InvalidModelException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
