/*
 * Base request contract carrying a Guid token under "t" and a Value of type T under "v".
 */
using System;
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.ServiceModel.Mobile
{
    [DataContract]
    public class PostRequest<T>
    {
        [DataMember(Name = "t")]
        public Guid Token;

        [DataMember(Name = "v")]
        public T Value;
    }
}
