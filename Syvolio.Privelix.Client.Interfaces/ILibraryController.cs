/*
 * Declares library queries keyed by a Guid token. Tracks, track files and a file path are located
 * by artist, album hash and album, with name where given. The in-memory database is read in pages
 * by batch id, offset and limit, or one item at a time by track id. GetSongCount alone takes an
 * encoded string and returns a bare long instead of a WebResponse.
 */
using System;
using Syvolio.HomeDJ.ServiceModel;

namespace Syvolio.Privelix.Client.Interfaces
{
    public interface ILibraryController
    {
        WebResponse<Track[]> GetTracks(Guid token, string artist, long albumHash, string album, string name);
        WebResponse<TrackInMemDb2> GetTrackInMemDb(Guid token, string batchId, int offset, int limit);
        WebResponse<TrackInMemDbItem2> GetTrackInMemDbItem(Guid token, long trackId);

        long GetSongCount(string enc);
        WebResponse<string[]> GetTrackFiles(Guid token, string artist, long albumHash, string album);

        WebResponse<string> GetFilePath(Guid token, string artist, long albumHash, string album, string name);
    }
}
