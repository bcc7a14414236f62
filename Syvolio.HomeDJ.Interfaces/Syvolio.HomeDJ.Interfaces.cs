/*
 * Declares two CoreWCF service contracts that share one XML namespace. IPlaylistService operations
 * take an authorization string with paging, sorting and search arguments, or a single request
 * object. IPlaylistSyncService operations take a Guid with an authorization string, or a sync
 * record. The invokers in CoreWCF.Dispatcher cast the service instance to these interfaces and
 * call these methods with arguments in declaration order.
 */
using CoreWCF;
using Syvolio.HomeDJ.ServiceModel.Mobile;
using System;

namespace Syvolio.HomeDJ.Interfaces
{
    // IPlaylistService.cs

    [ServiceContract(Namespace = "http://syvolio.com/homedj/service/mobile/playlist")]
    public interface IPlaylistService
    {
        /// <summary>
        /// Parameter order matters: GetListInvoker fills these eight parameters by position from
        /// input slots 0 to 7.
        /// </summary>
        [OperationContract]
        PlaylistResponse GetList(string authorization, int takenumber, int takenext, int typenumber, Syvolio.HomeDJ.ServiceModel.Mobile.OrderByEnum orderby, string search, long versionSeed, bool allowPositiveNegatives);
        [OperationContract]
        PlaylistItemResponse GetQueue(string authorization, string searchtext, Guid seed, int takenumber, int takenext, bool reloadQueue);

        [OperationContract]
        PlaylistItemResponse GetItems(string authorization, long playListId, int takenumber, int takenext, bool allowPositiveNegatives);
        /// <summary>
        /// The four CreateQueueBy methods share one signature, so their invokers unpack the same
        /// slot layout.
        /// </summary>
        [OperationContract]
        string CreateQueueByAlbum(string authorization, string tagname, int typenumber, Guid seed, string searchText);

        [OperationContract]
        string CreateQueueByArtist(string authorization, string tagname, int typenumber, Guid seed, string searchText);

        [OperationContract]
        string CreateQueueByGenre(string authorization, string tagname, int typenumber, Guid seed, string searchText);

        [OperationContract]
        string CreateQueueByFolder(string authorization, string tagname, int typenumber, Guid seed, string searchText);

        [OperationContract]
        string CreateQueueAll(string authorization, string searchText, Guid seed);
        [OperationContract]
        string UpdatePlayCount(string authorization, long songId, string positiveNegative);
        /// <summary>
        /// RenamePlaylist and DeletePlaylist each take a single string, filled from a single input
        /// slot.
        /// </summary>
        [OperationContract]
        string RenamePlaylist(string authorization);
        [OperationContract]
        string DeletePlaylist(string authorization);

        [OperationContract]
        string PlaylistSyncStarted(PlaylistSyncStartRequest request);

        [OperationContract]
        string SavePlaylistHeader(PlaylistHeaderRequest request);

        [OperationContract]
        string AddPlaylistDetails(PlaylistDetailRequest request);

        [OperationContract]
        CommitPlaylistResponse CommitPlaylist(CommitPlaylistRequest request);

        [OperationContract]
        PlaylistDatesResponse GetDates(PlaylistDatesRequest request);

        [OperationContract]
        PlaylistHeaderResponse GetHeader(PlaylistRequest request);

        [OperationContract]
        string DeleteServerPlaylist(PlaylistRequest request);

        [OperationContract]
        string UpdateStatus(PlaylistUpdateStatusRequest request);
    }

    // IPlaylistSyncService.cs

    [ServiceContract(Namespace = "http://syvolio.com/homedj/service/mobile/playlist")]
    public interface IPlaylistSyncService
    {
        /// <summary>
        /// DeletePlaylist below shares its name with IPlaylistService.DeletePlaylist but has a
        /// different signature and return type; the invoker keys include the interface name to keep
        /// the two apart.
        /// </summary>
        [OperationContract]
        PlaylistServerHeaderSyncInfo[] GetServerSyncHeaders(Guid deviceId, string authorization);

        [OperationContract]
        bool UploadPlaylist(PlaylistSyncRecord playlist);

        [OperationContract]
        PlaylistSyncRecord LoadPlaylist(Guid deviceId, string authorization, bool synchronize);

        [OperationContract]
        bool DeletePlaylist(Guid deviceId, string authorization);
    }
}
