/*
 * Declares playlist calls: publishing M3U playlists, uploading playlist data with an offset
 * (iTunes included), reading details from an encoded string, and listing playlists by token and a
 * changed value.
 */
using System;
using Syvolio.HomeDJ.ServiceModel;

namespace Syvolio.Privelix.Client.Interfaces
{
    public interface IPlaylistController
    {
        string PublishPlaylists(PublishPlaylistsArgs args);
        string UploadPlaylists(UploadPlaylistsArgs args );
        string UploadiTunesPlaylists(UploadPlaylistsArgs args);

        PlaylistItem[] GetPlaylistDetails(string enc);

        string GetPlaylists(Guid token, long changed);

    }
}
