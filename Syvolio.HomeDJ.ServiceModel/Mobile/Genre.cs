/*
 * Genre list contracts; Genre carries an id, a name and three counts under short keys.
 */
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.ServiceModel.Mobile
{
    [DataContract(Name = "r")]
    public class GenreResponse : WebResponse<Genre[]>
    {
        [DataMember(Name = "c")]
        public int Count;
    }

    [DataContract(Name = "g")]
    public class Genre
    {
        [DataMember(Name = "id")]
        public int GenreId;

        [DataMember(Name = "n")]
        public string Name;

        /// <summary>
        /// Key "ac" here holds the artist count, whereas in Artist the same key holds AlbumCount.
        /// </summary>
        [DataMember(Name = "ac")]
        public int Artists;

        [DataMember(Name = "alc")]
        public int Albums;

        [DataMember(Name = "sc")]
        public int Tracks;
        
    }
}
