/*
 * Exception that ExceptionFactory.Create builds for the name "TranscodingFailedException",
 * carrying just the message.
 */
using System;
using System.Runtime.Serialization;

namespace  Syvolio.HomeDJ.ServiceModel.Exceptions
{
    [Serializable]
    public class TranscodingFailedException	: Exception
	{
		public TranscodingFailedException()
		{
		}

		public TranscodingFailedException(string message) : base(message)
		{
		}

		public TranscodingFailedException(string message, Exception inner) : base(message, inner)
		{
		}

		/// <summary>
		/// Deserialization constructor required for a [Serializable] exception type to round-trip.
		/// </summary>
		protected TranscodingFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
