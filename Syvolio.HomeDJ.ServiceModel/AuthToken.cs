namespace Syvolio.HomeDJ.ServiceModel
{
    /// <summary>
    /// Contains authorization token and various settings
    /// </summary>
    public class AuthToken
    {
        /// <summary>
        /// This token is used when sending SSL request to the server
        /// </summary>
        public string UserToken { get; set; }

        /// <summary>
        /// This token is used when performing communication that is not over SSL
        /// </summary>
        public string ServerToken { get; set; }
        public string FriendId { get; set; }
        public bool AllowDownload { get; set; }

        public string ServerIpAddress { get; set; }
        public int ServerTcpPort { get; set; }

        public bool CloudAccess { get; set; }
        public bool HomeServerConnected { get; set; }
        public bool IsRelay { get; set; }
        public UserTokenErrorCode ErrorCode { get; set; }
    }

    /// <summary>
    ///   Contains UserName that originally uploaded or updated the song; also contains upload-related data (offset played, length, etc.)
    /// </summary>
    public class UploadMessage
    {
        /// <summary>
        ///   UserName that originally uploaded or updated the song
        /// </summary>
        public string UserName { get; set; }

        public string FileName { get; set; }
        public string Start { get; set; }
        public string Duration { get; set; }
        public string Message { get; set; }
        public bool Failed{ get; set;}
    }

    public class UserContext
    {
        /// <summary>
        ///   User id in the database
        /// </summary>
        public int ClientId { get; set; }

        /// <summary>
        ///   HomeDj user id that user share their library with
        /// </summary>
        public int FriendId { get; set; }

        /// <summary>
        /// Token that user authenticates with. Can be server or user token
        /// </summary>
        public System.Guid Token { get; set; }
    }
}
