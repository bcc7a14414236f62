using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.ServiceModel
{
    /// <summary>
    /// Represents result of call to special service method that can return an error
    /// </summary>
    /// <typeparam name="T">type of value returned by the service</typeparam>
    [DataContract]
    public class ServiceCallResult<T>
    {
        /// <summary>
        ///   Actual value returned by the service call
        /// </summary>
        [DataMember]
        public T Value { get; set; }

        /// <summary>
        ///   Error message (empty string if no error)
        /// </summary>
        [DataMember]
        public string ErrorMessage { get; set; }

        /// <summary>
        ///   Checks if the service call returned error and throws CentralServerException in that case
        /// </summary>
        public void ThrowIfFailed()
        {
            if (!string.IsNullOrEmpty(ErrorMessage))
                throw new Exceptions.CentralServerException(ErrorMessage);
        }
    }
}
