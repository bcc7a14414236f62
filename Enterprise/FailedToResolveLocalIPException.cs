/*
 * Defines a serializable exception that adds no state; each of its four constructors passes its
 * arguments unchanged to Exception.
 */
namespace Enterprise
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class FailedToResolveLocalIPException : Exception
    {
        public FailedToResolveLocalIPException() { }

        public FailedToResolveLocalIPException(string message) : base(message) { }

        public FailedToResolveLocalIPException(string message, Exception inner) : base(message, inner) { }

        protected FailedToResolveLocalIPException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
