/*
 * Exception that ExceptionFactory.Create builds for the name "ConversionFailedException", using
 * only the message constructor.
 */
using System;
using System.Runtime.Serialization;

namespace  Syvolio.HomeDJ.ServiceModel.Exceptions
{
    [Serializable]
    public class ConversionFailedException : Exception
    {
        public ConversionFailedException()
        {
        }

        public ConversionFailedException(string message) : base(message)
        {
        }

        public ConversionFailedException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Deserialization constructor that the [Serializable] formatter calls to restore the
        /// message and other base Exception state.
        /// </summary>
        protected ConversionFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
