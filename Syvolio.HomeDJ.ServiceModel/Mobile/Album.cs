/*
 * Data contracts for album listings: AlbumResponse adds a count to the Album array it inherits
 * from WebResponse, and every field is serialized under the short key named in its DataMember
 * attribute, so renaming a field is harmless but changing a key breaks clients.
 */
using System.Runtime.Serialization;


namespace Syvolio.HomeDJ.ServiceModel.Mobile
{
    [DataContract(Name = "r")]
    public class AlbumResponse : WebResponse<Album[]>
    {
        [DataMember(Name = "c")]
        public int Count;
    }

    [DataContract(Name = "a")]
    public class Album
    {
        [DataMember(Name = "id")]
        public int AlbumId;

        [DataMember(Name = "n")]
        public string Name;

        [DataMember(Name = "h")]
        public long AlbumHash;

        [DataMember(Name = "a")]
        public string Artist;

        [DataMember(Name = "c")]
        public int SongCount;

        [DataMember(Name = "y")]
        public int Year;

        [DataMember(Name = "d")]
        public int Duration;

        [DataMember(Name = "g")]
        public string Genre;

        [DataMember(Name = "gid")]
        public int GenreId;

        [DataMember(Name = "aid")]
        public int ArtistId;

    }
}
