/*
 * Data contract for an issued token: the Guid value, the server IP and port to reach, an error
 * message, a friend id and a download setting.
 */
using System;
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.ServiceModel
{
    [DataContract]
    public class Token
    {

        [DataMember]
        public Guid Value{get;set;}

        [DataMember]
        public string ServerIp { get; set; }

        [DataMember]
        public int ServerPort { get; set; }

        /// <summary>
        /// Error message if any received from the server.
        /// </summary>
        [DataMember]
        public string ErrorMessage { get; set; }

        [DataMember]
        public string FriendId { get; set; }

        /// <summary>
        /// This is an int here, while AuthToken.AllowDownload with the same name is a bool.
        /// </summary>
        [DataMember]
        public int AllowDownload { get; set; }
    }
}
