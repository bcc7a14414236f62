using System;
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.ServiceModel
{
    /// <summary>
    /// Represent request that is possible to get from web api pages (like search request
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [DataContract]
    public class WebApiPostRequest<T>
    {
        /// <summary>
        /// Token (user or server)
        /// </summary>
        [DataMember]
        public Guid Token;

        /// <summary>
        /// Information passed through from client
        /// </summary>
        [DataMember]
        public T PostData;

        public WebApiPostRequest() { }

        public WebApiPostRequest(Guid token, T data)
        {
            Token = token;
            PostData = data;
        }
    }
}
