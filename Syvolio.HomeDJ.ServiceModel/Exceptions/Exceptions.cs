/*
 * Five serializable exception types, each derived directly from Exception and adding no fields or
 * behaviour of their own. Each has the same constructor set: parameterless, message, message with
 * inner exception, and a protected constructor taking SerializationInfo and StreamingContext. The
 * types differ only in name and in what the parameterless constructor uses as the message. Callers
 * tell failures apart by catching the specific type, because no extra data travels with them.
 */
using System;
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.ServiceModel.Exceptions
{
    /// <summary>
    /// The parameterless constructor supplies the fixed message "Service returned error."; the
    /// other public constructors pass the message and inner exception straight to Exception.
    /// </summary>
    [Serializable]
    public class ServiceReturnedErrorException : Exception
    {
        //
        // For guidelines regarding the creation of new exception types, see
        //    http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpgenref/html/cpconerrorraisinghandlingguidelines.asp
        // and
        //    http://msdn.microsoft.com/library/default.asp?url=/library/en-us/dncscol/html/csharp07192001.asp
        //

        public ServiceReturnedErrorException()
            : base("Service returned error.")
        {
        }
        public ServiceReturnedErrorException(string message)
            : base(message)
        {
        }
        public ServiceReturnedErrorException(string message, Exception inner)
            : base(message, inner)
        {
        }
        /// <summary>
        /// Exception implements ISerializable, and the runtime calls this constructor when it
        /// rebuilds the exception from serialized data. Removing it makes deserialization of this
        /// [Serializable] type fail.
        /// </summary>
        protected ServiceReturnedErrorException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The parameterless constructor passes no message, so Message falls back to the runtime's
    /// generic default text.
    /// </summary>
    [Serializable]
    public class HackerException : Exception
    {
        //
        // For guidelines regarding the creation of new exception types, see
        //    http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpgenref/html/cpconerrorraisinghandlingguidelines.asp
        // and
        //    http://msdn.microsoft.com/library/default.asp?url=/library/en-us/dncscol/html/csharp07192001.asp
        //

        public HackerException() { }
        public HackerException(string message) : base(message) { }
        public HackerException(string message, Exception inner) : base(message, inner) { }
        protected HackerException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context) { }
    }

    /// <summary>
    /// This type also leaves Message at the runtime default when built without arguments, so a
    /// caller should pass a message to say which frame search failed.
    /// </summary>
    [Serializable]
    public class FirstFrameNotFoundException : Exception
    {
        //
        // For guidelines regarding the creation of new exception types, see
        //    http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpgenref/html/cpconerrorraisinghandlingguidelines.asp
        // and
        //    http://msdn.microsoft.com/library/default.asp?url=/library/en-us/dncscol/html/csharp07192001.asp
        //

        public FirstFrameNotFoundException() { }
        public FirstFrameNotFoundException(string message) : base(message) { }
        public FirstFrameNotFoundException(string message, Exception inner) : base(message, inner) { }
        protected FirstFrameNotFoundException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context) { }
    }

    /// <summary>
    /// Unlike most types here, the parameterless constructor sets the readable message "Profanity
    /// detected".
    /// </summary>
    [Serializable]
    public class ProfanityDetectedException : Exception
    {
        //
        // For guidelines regarding the creation of new exception types, see
        //    http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpgenref/html/cpconerrorraisinghandlingguidelines.asp
        // and
        //    http://msdn.microsoft.com/library/default.asp?url=/library/en-us/dncscol/html/csharp07192001.asp
        //
        public ProfanityDetectedException() : base("Profanity detected") { }
        public ProfanityDetectedException(string message) : base(message) { }
        public ProfanityDetectedException(string message, Exception inner) : base(message, inner) { }
        protected ProfanityDetectedException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context) { }
    }

    /// <summary>
    /// Parameterless construction leaves Message at the runtime default, as with
    /// FirstFrameNotFoundException.
    /// </summary>
    [Serializable]
    public class ArtworkNotFoundException : Exception
    {
        //
        // For guidelines regarding the creation of new exception types, see
        //    http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpgenref/html/cpconerrorraisinghandlingguidelines.asp
        // and
        //    http://msdn.microsoft.com/library/default.asp?url=/library/en-us/dncscol/html/csharp07192001.asp
        //
        public ArtworkNotFoundException() { }
        public ArtworkNotFoundException(string message) : base(message) { }
        public ArtworkNotFoundException(string message, Exception inner) : base(message, inner) { }
        protected ArtworkNotFoundException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context) { }
    }
}
