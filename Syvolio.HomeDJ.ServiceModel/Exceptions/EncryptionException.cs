/*
 * Exception that ExceptionFactory.Create builds for the name "EncryptionException"; only the
 * message constructor is reached from there.
 */
using System;
using System.Runtime.Serialization;

namespace  Syvolio.HomeDJ.ServiceModel.Exceptions
{
    [Serializable]
    public class EncryptionException	: Exception
	{
		public EncryptionException()
		{
		}

		public EncryptionException(string message) : base(message)
		{
		}

		public EncryptionException(string message, Exception inner) : base(message, inner)
		{
		}

		/// <summary>
		/// Rebuilds the base state when deserialized.
		/// </summary>
		protected EncryptionException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
