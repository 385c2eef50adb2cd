/*
 * Serializable exception type with the four standard constructors. It adds no data beyond the
 * message and inner exception, so callers can tell it apart only by its type when catching.
 */
using System;
using System.Runtime.Serialization;

namespace Prinerio.Storefront.Connector.InriverPmc
{
    [Serializable]
    public class LinkTypeNotFoundException : Exception
    {
        public LinkTypeNotFoundException() : base()
        {
        }

        public LinkTypeNotFoundException(string message) : base(message)
        {
        }

        public LinkTypeNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }

        protected LinkTypeNotFoundException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}
