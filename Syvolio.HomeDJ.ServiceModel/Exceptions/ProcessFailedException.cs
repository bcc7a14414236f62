/*
 * Exception that ExceptionFactory.Create builds for the name "ProcessFailedException"; like the
 * other failure types here, it adds no fields beyond Exception.
 */
using System;
using System.Runtime.Serialization;

namespace  Syvolio.HomeDJ.ServiceModel.Exceptions
{
    [Serializable]
    public class ProcessFailedException : Exception
    {
        public ProcessFailedException()
        {
        }

        public ProcessFailedException(string message) : base(message)
        {
        }

        public ProcessFailedException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Used only when the exception is deserialized.
        /// </summary>
        protected ProcessFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
