/*
 * Defines argument shapes for playlist and file calls. PublishPlaylistsArgs carries M3U playlists
 * with an iTunes flag, UploadPlaylistsArgs carries string data with an offset, and UploadFileData
 * pairs base64 data with an upload request header.
 */
namespace Syvolio.Privelix.Client.Interfaces
{
    public class PublishPlaylistsArgs
    {
        public string UserName;
        public Syvolio.HomeDJ.ServiceModel.M3U[] Playlists;
        public bool IsItunes;
    }
 
    public class UploadPlaylistsArgs
    {
        public string UserName;
        public string Data;
        public int Offset;
    }

    public class UploadFileData
    {
        public string DataBase64;
        public Syvolio.HomeDJ.ServiceModel.FileUploadContracts.FileUploadRequestHeader Header;
    }

}
