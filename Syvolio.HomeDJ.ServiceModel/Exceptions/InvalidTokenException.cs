/*
 * Exception for token failures; ExceptionFactory.Create uses its single-string constructor, so
 * instances built there carry the received message rather than the default text.
 */
using System;
using System.Runtime.Serialization;

namespace  Syvolio.HomeDJ.ServiceModel.Exceptions
{
    [Serializable]
    public class InvalidTokenException : Exception
    {
        /// <summary>
        /// The parameterless form always carries the fixed message "Invalid Token".
        /// </summary>
        public InvalidTokenException()
            : base("Invalid Token")
        {
        }

        public InvalidTokenException(string tokenReceived, string realToken)
            : base("Invalid Token")
        {
        }

        public InvalidTokenException(string message) : base(message)
        {
        }

        public InvalidTokenException(string message, Exception inner) : base(message, inner)
        {
        }

        protected InvalidTokenException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
