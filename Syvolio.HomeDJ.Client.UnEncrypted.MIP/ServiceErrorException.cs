/*
 * Raised by MusicIpServiceBase.Invoke when a reply is an error text or a request fails; it has the
 * standard exception constructors, including the one for serialization.
 */
using System;

namespace Syvolio.HomeDJ.Client.UnEncrypted.MIP
{
	[Serializable()]
	public class ServiceErrorException : Exception
	{
		public ServiceErrorException() { }
		public ServiceErrorException(string message) : base(message) { }
		public ServiceErrorException(string message, Exception inner) : base(message, inner) { }
		protected ServiceErrorException(
		  System.Runtime.Serialization.SerializationInfo info,
		  System.Runtime.Serialization.StreamingContext context)
			: base(info, context) { }
	}
}
