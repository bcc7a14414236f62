/*
 * Exception that ExceptionFactory.Create builds when the type name is "CentralServerException".
 */
using System;
using System.Runtime.Serialization;

namespace  Syvolio.HomeDJ.ServiceModel.Exceptions
{
    [Serializable]
    public class CentralServerException	: Exception
	{
		public CentralServerException()
		{
		}

		public CentralServerException(string message) : base(message)
		{
		}

		public CentralServerException(string message, Exception inner) : base(message, inner)
		{
		}

		/// <summary>
		/// Needed by binary serialization to rebuild the exception from SerializationInfo.
		/// </summary>
		protected CentralServerException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
