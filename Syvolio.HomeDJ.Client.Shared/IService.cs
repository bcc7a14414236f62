/*
 * Declares the commands the home server answers when the central server relays them. Every method
 * takes the session token as its first argument, and two of them return streams.
 */
using System.IO;
using Syvolio.HomeDJ.ServiceModel;

namespace Syvolio.HomeDJ.Client.Shared
{
    /// <summary>Commands the central server relays to the home server (the service library's MainService has them).</summary>
    public interface IService
    {
        bool CheckConnection(string token);
        VersionResponse CheckVersion(string token);
        bool ClearArtworkCache(string token);
        MixResult[] CreateMix(string token, int count, int style, int variety, bool mixgenre, string seeds, int rejectsize);
        Stream GetArtwork2(string token, string artist, string albumKey, string name, bool thumb);
        ServerStateInfo GetServerState(string token);
        string PushUpdate(string token, string version);
        bool RefreshLibrary(string token);
        void StartLibraryScan(string token);
        void StopConversion(string token, string fileName);
        bool ValidateToken(string token);
        /// <summary>
        /// Finds the track by its numeric id, whereas GetArtwork2 is given artist, album key and
        /// name.
        /// </summary>
        Stream GetPreview(string token, long id);
    }
}
