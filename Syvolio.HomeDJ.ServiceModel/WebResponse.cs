/*
 * Envelope returned by web API GET methods, holding either a value or an error given by message
 * and exception type name, under the short JSON names "em", "et" and "v". The exception
 * constructor records just the message and the short type name. ThrowIfFailed on the receiving
 * side maps that name back to an exception of a matching type, so errors cross the wire and are
 * rethrown.
 */
using System;
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.ServiceModel
{
    /// <summary>
    /// Represents standard response from the web api GET methods
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [DataContract]
    public class WebResponse<T> : IWebResponse
    {
        public WebResponse()
        {

        }

        /// <summary>
        /// Keeps only ex.Message and the type's short Name, with no namespace, inner exception or
        /// stack trace, and ThrowIfFailed matches on that name.
        /// </summary>
        public WebResponse(Exception ex)
        {
            ErrorMessage = ex.Message;
            ErrorType = ex.GetType().Name;
        }

        public WebResponse(T value)
        {
            Value = value;
        }

        /// <summary>
        /// An error message (if any) associated with exception raised during the operation on server
        /// </summary>
        [DataMember(Name = "em")]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Represents exception type
        /// </summary>
        [DataMember(Name = "et")]
        public string ErrorType { get; set; }

        /// <summary>
        /// value returned by call
        /// </summary>
        [DataMember(Name = "v")]
        public T Value { get; set; }

        /// <summary>
        /// Throws server exception if any found
        /// </summary>
        public void ThrowIfFailed()
        {
            // Either field being non-empty counts as failure. A message with a null ErrorType
            // still throws, through the default case.
            if (!string.IsNullOrEmpty(ErrorType) || !string.IsNullOrEmpty(ErrorMessage))
            {
                //find appropriate known exception and throw that; otherwise throw generic ServiceReturnedErrorException;
                switch (ErrorType)
                {
                    // Matching uses the short name only, so a same-named exception from any
                    // namespace maps to the type listed here. The new exception carries only the
                    // message.
                    case "InvalidTokenException":
                        throw new Exceptions.InvalidTokenException(ErrorMessage);
                    case "SecurityException":
                        throw new System.Security.SecurityException(ErrorMessage);
                    case "AuthenticationFailedException":
                        throw new Exceptions.AuthenticationFailedException(ErrorMessage);
                    case "NotFoundException":
                        throw new Exceptions.NotFoundException(ErrorMessage);
                    case "FileNotFoundException":
                        throw new System.IO.FileNotFoundException(ErrorMessage);
                    case "DirectoryNotFoundException":
                        throw new System.IO.DirectoryNotFoundException(ErrorMessage);
                    case "InvalidDataException":
                        throw new System.IO.InvalidDataException(ErrorMessage);
                    case "OperationCanceledException":
                        throw new OperationCanceledException(ErrorMessage);
                    case "TimeoutException":
                        throw new TimeoutException(ErrorMessage);
                    case "TranscodingFailedException":
                        throw new Exceptions.TranscodingFailedException(ErrorMessage);
                    case "ConversionFailedException":
                        throw new Exceptions.ConversionFailedException(ErrorMessage);
                    case "ArgumentException":
                        throw new ArgumentException(ErrorMessage);
                    // Any unlisted type name, including null or empty, becomes
                    // ServiceReturnedErrorException with the message.
                    default:
                        throw new Exceptions.ServiceReturnedErrorException(ErrorMessage);
                }

            }
        }
    }

}
