/*
 * Declares ReplayGain calls: reading one track's value by token and id, plus a scan workflow keyed
 * by sid. The workflow counts pending tracks or albums, fetches the next ones and an album's
 * songs, saves results, clears failed scans and reports percent complete.
 */
using System;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.ServiceModel.Rg;

namespace Syvolio.Privelix.Client.Interfaces
{
    public interface IRgController
    {
        ReplayGain Get(Guid token, long id);

        int CountToScan(string sid);
        int ClearFailedScans(string sid);

        Syvolio.HomeDJ.ServiceModel.Rg.RgScan[] GetNextToScan(string sid);
        void Save(Syvolio.HomeDJ.ServiceModel.Rg.RgInfoSaveRequest r);

        int AlbumsToScan(string sid);
        int[] GetAlbumsNextToScan(string sid);
        Syvolio.HomeDJ.ServiceModel.Rg.RgScan[] GetAlbumSongsToScan(int albumId, string sid);

        int GetReplayGainPctComplete(string sid);

    }
}
