/*
 * Exception that ExceptionFactory.Create raises for the name "FileExtensionNotSupportedException",
 * passing the received message to the single-string constructor.
 */
using System;
using System.Runtime.Serialization;

namespace  Syvolio.HomeDJ.ServiceModel.Exceptions
{
    [Serializable]
    public class FileExtensionNotSupportedException : Exception
    {
        public FileExtensionNotSupportedException()
        {
        }

        public FileExtensionNotSupportedException(string message) : base(message)
        {
        }

        public FileExtensionNotSupportedException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Called by the serialization formatter, not by user code, to restore the message and
        /// inner exception.
        /// </summary>
        protected FileExtensionNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
