/*
 * Defines a generic exception for a failed cast to T; the constructor that takes an object builds
 * its message from that object's runtime type and T.
 */
namespace Enterprise
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class CastFailedException<T> : Exception
    {
        public CastFailedException(object fromInstance)
            : this(GetMessage(fromInstance))
        { }

        /// <summary>
        /// Uses assembly-qualified names, with "Unknown" as the source for null. For example, a
        /// null instance with T as int gives Unable to cast 'Unknown' type to 'System.Int32, …'.
        /// </summary>
        private static string GetMessage(object fromInstance)
        {
            string fromType = "Unknown";
            string toType = typeof(T).AssemblyQualifiedName;
            if (fromInstance != null)
            {
                fromType = fromInstance.GetType().AssemblyQualifiedName;
            }

            return String.Format("Unable to cast '{0}' type to '{1}'", fromType, toType);
        }


        public CastFailedException() : base()
        { }

        public CastFailedException(string message) : base(message)
        { }

        public CastFailedException(string message, Exception inner) : base(message, inner)
        { }

        protected CastFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }
}
