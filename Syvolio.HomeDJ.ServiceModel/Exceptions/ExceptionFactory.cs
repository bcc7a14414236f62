/*
 * Turns an exception type name and a message into a thrown exception: Throw hands both to Create,
 * which picks the class whose short name matches and constructs it with the message alone, so no
 * inner exception or stack trace from the source is carried over.
 */
using System;
using Syvolio.HomeDJ.ServiceModel.Exceptions;

namespace  Syvolio.HomeDJ.ServiceModel.Exceptions
{
    public static class ExceptionFactory
    {
        /// <summary>
        /// Returns rather than throws, so the exception is built before Throw raises it and its
        /// stack trace starts at Throw.
        /// </summary>
        private static Exception Create(string typeString, string msg)
        {
            // Matching is exact and case-sensitive on the unqualified name, so "TimeoutException"
            // maps to TimeoutException but "System.TimeoutException" or "timeoutexception" falls
            // through.
            switch (typeString)
            {
                case "AuthenticationFailedException":
                    return new AuthenticationFailedException(msg);
                case "ClientNotConnectedException":
                    return new ClientNotConnectedException(msg);
                case "InvalidTokenException":
                    return new InvalidTokenException(msg);
                case "HackerException":
                    return new HackerException(msg);
                case "FirstFrameNotFoundException":
                    return new FirstFrameNotFoundException(msg);
                case "NotFoundException":
                    return new NotFoundException(msg);
                case "CentralServerException":
                    return new CentralServerException(msg);
                case "EncryptionException":
                    return new EncryptionException(msg);
                case "FileExtensionNotSupportedException":
                    return new FileExtensionNotSupportedException(msg);
                case "ProcessFailedException":
                    return new ProcessFailedException(msg);
                case "ConversionFailedException":
                    return new ConversionFailedException(msg);
                case "TranscodingFailedException":
                    return new TranscodingFailedException(msg);
                case "SecurityException":
                    return new System.Security.SecurityException(msg);
                case "FileNotFoundException":
                    return new System.IO.FileNotFoundException(msg);
                case "DirectoryNotFoundException":
                    return new System.IO.DirectoryNotFoundException(msg);
                case "InvalidDataException":
                    return new System.IO.InvalidDataException(msg);
                case "OperationCanceledException":
                    return new OperationCanceledException(msg);
                case "TimeoutException":
                    return new TimeoutException(msg);
                case "ArgumentException":
                    return new ArgumentException(msg);
            }
            // Any name not listed, including null, yields ServiceReturnedErrorException with the
            // same message.
            return new ServiceReturnedErrorException(msg);
        }

        /// <summary>
        /// Never returns normally; it always throws the exception that Create built.
        /// </summary>
        public static void Throw(string typeString, string message)
        {
            throw Create(typeString, message);
        }
    }      
}
