/*
 * Container for search results across playlists, artists, albums, songs, folders and genres, with
 * a separate count property for each category; it is not a data contract.
 */
using System.Collections.Generic;

namespace Syvolio.HomeDJ.ServiceModel.Mobile
{
    public class FullTextSearchResults
    {    
        /// <summary>
        /// Only six lists are created here; GenreGroups and Genres stay null until assigned, so
        /// code reading them must check for null.
        /// </summary>
        public FullTextSearchResults()
        {
            UserPlaylists = new List<PlaylistDTO>();
            Playlists = new List<PlaylistDTO>();
            Artists = new List<Artist>();
            Albums = new List<Album>();
            Songs = new List<Track>();
            Folders = new List<FolderItem>();
        }
        public List<PlaylistDTO> UserPlaylists { get; set; }
        public List<PlaylistDTO> Playlists { get; set; }
        public List<Artist> Artists { get; set; }
        public List<Album> Albums { get; set; }
        public List<Track> Songs { get; set; }
        public List<FolderItem> Folders { get; set; }
        public List<GenreGroup> GenreGroups { get; set; }
        public List<Genre> Genres { get; set; }

        /// <summary>
        /// Counts are not tied to the lists and may differ from their Count.
        /// </summary>
        public int ArtistCount { get; set; }
        public int AlbumCount { get; set; }
        public int SongCount { get; set; }
        public int FolderCount { get; set; }
        public int PlaylistCount { get; set; }
        public int UserPlaylistCount { get; set; }
        public int GenreGroupCount { get; set; }
        public int GenreCount { get; set; }
  
    }
}
