/*
 * Serializable exception type with the four standard constructors. It carries no data beyond the
 * message and inner exception, so catch blocks can only distinguish it by type.
 */
using System;
using System.Runtime.Serialization;

namespace Prinerio.Storefront.Connector.InriverPmc
{
    [Serializable]
    public class FieldNotFoundException : Exception
    {
        public FieldNotFoundException() : base()
        {
        }

        public FieldNotFoundException(string message) : base(message)
        {
        }

        public FieldNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }

        protected FieldNotFoundException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}
