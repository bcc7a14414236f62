/*
 * Declares a playlist sync contract keyed by a Guid token and a string key. Headers are listed,
 * and playlists loaded or deleted, over GET query strings, while an upload sends a
 * PlaylistSyncRecord as the bare POST body. The token binds from the query as a Guid, so text that
 * does not parse as one is rejected before the operation runs.
 */
using System;
using System.ServiceModel;
using CoreWCF.Web;

namespace Syvolio.HomeDJ.Interfaces
{
    [ServiceContract]
    public interface IPlaylistSyncService
    {
        [OperationContract]
        [WebGet(UriTemplate = "/GetServerSyncHeaders?t={token}&k={key}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        PlaylistServerHeaderSyncInfo[] GetServerSyncHeaders(Guid token, string key);

        [OperationContract]
        [WebInvoke(UriTemplate = "/UploadPlaylist", Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        bool UploadPlaylist(PlaylistSyncRecord playlist);

        /// <summary>
        /// headerOnly binds from the h query variable as the text true or false.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/LoadPlaylist?t={token}&k={key}&h={headerOnly}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        PlaylistSyncRecord LoadPlaylist(Guid token, string key, bool headerOnly);

        [OperationContract]
        [WebGet(UriTemplate = "/DeletePlaylist?t={token}&k={key}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        bool DeletePlaylist(Guid token, string key);
    }
}
