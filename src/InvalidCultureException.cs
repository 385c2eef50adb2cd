/*
 * Exception raised by the CVL manager when a requested culture is not among the languages the PIM
 * reports. It carries only a message and an optional inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace Prinerio.Storefront.Connector.InriverPmc
{
    public class InvalidCultureException : Exception
    {
        public InvalidCultureException() : base()
        { }
        public InvalidCultureException(string message) : base(message)
        { }
        public InvalidCultureException(string message, Exception inner) : base(message, inner) { }

        protected InvalidCultureException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
