/*
 * Plain genre group model with an Id, a name, a details string and four counts; it carries no
 * serialization attributes.
 */
namespace Syvolio.HomeDJ.ServiceModel.Mobile
{
    public class GenreGroup
    {
        public long Id { get; set; }

        public string Name { get; set; }
        public int GenreCount { get; set; }
        public int SongCount { get; set; }
        public int ArtistCount { get; set; }
        public int AlbumCount { get; set; }
        public string Details { get; set; }
   }
}
