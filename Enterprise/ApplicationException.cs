/*
 * Defines an abstract, serializable exception base that adds no state; only derived types can
 * create it, and each protected constructor passes its arguments unchanged to Exception.
 */
namespace Enterprise
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public abstract class ApplicationException : Exception
    {
        protected ApplicationException()
        { }

        protected ApplicationException(string msg)
            : base(msg)
        { }

        protected ApplicationException(string msg, Exception innerException)
            : base(msg, innerException)
        { }

        protected ApplicationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
