/*
 * Three exception types that carry only a message: a failed sign-in, something not found, and a
 * client that is not connected. Only the sign-in exception can also be built without a message.
 */
using System;

namespace  Syvolio.HomeDJ.ServiceModel.Exceptions
{
    [Serializable]
    public class AuthenticationFailedException : Exception
    {
        public AuthenticationFailedException() { }
        public AuthenticationFailedException(string message) : base(message) { }
    }

    [Serializable]
    public class NotFoundException : Exception
    {
        public NotFoundException(string message) : base(message) { }
    }

    [Serializable]
    public class ClientNotConnectedException : Exception
    {
        public ClientNotConnectedException(string message) : base(message) { }
    }
}
