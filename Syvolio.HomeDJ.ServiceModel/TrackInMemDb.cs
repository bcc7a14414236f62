/*
 * Data contracts for a batch of in-memory track rows, tagged with LastBatchId. TrackInMemDb holds
 * TrackInMemDbItem rows plus artist, album and song lists; TrackInMemDb2 holds TrackInMemDbItem2
 * rows, which add a preview flag, genre text and genre id. TrackInMemDbItem3 extends those rows
 * with a replay gain volume and a seekable flag. The Db classes are plain records keyed by long
 * ids, and DbSong points to its artist, album and genre by id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.ServiceModel
{
    [Serializable]
    [DataContract]
    public class TrackInMemDb
    {
        [DataMember]
        public Guid LastBatchId{get;set;}

        public TrackInMemDb()
        {
         
            // DataContractSerializer does not run this constructor, so a deserialized instance has
            // Items only if the data carries them.
            Items = new TrackInMemDbItem[0];
        }
        [DataMember]
        public TrackInMemDbItem[] Items { get; set; }

        /// <summary>
        /// The lists are serialized through their private fields. Each getter creates an empty list
        /// when the field is null, so an instance whose data lacks a list still returns a usable
        /// one.
        /// </summary>
        [DataMember]
        private List<DbArtist> _artists;

        public List<DbArtist> Artists
        {
            get
            {
                _artists ??= new List<DbArtist>();
                return _artists;
            }
        }

        [DataMember]
        private List<DbAlbum> _albums;
        public List<DbAlbum> Albums
        {
            get
            {
                _albums ??= new List<DbAlbum>();
                return _albums;
            }
        }

        [DataMember]
        private List<DbSong> _songs;
        public List<DbSong> Songs
        {
            get
            {
                _songs ??= new List<DbSong>();
                return _songs;
            }
        }
    }

    [Serializable]
    [DataContract]
    public class TrackInMemDb2
    {

        public TrackInMemDb2()
        {

        
        }

        [DataMember]
        public Guid LastBatchId{get;set;}
        /// <summary>
        /// Unlike TrackInMemDb, Items has no default here and stays null until assigned or
        /// deserialized.
        /// </summary>
        [DataMember]
        public TrackInMemDbItem2[] Items { get; set; }
    }

    public class DbArtist
    {
        public long Id;
        public string Name;
    }

    public class DbAlbum
    {
        public long Id;
        public long Hash;
        public string Name;
    }

    public class DbGenre
    {
        public long Id;
        public string Name;
    }

    public class DbSong
    {
        public long Id { get; set; }
        public long ArtistId { get; set; }
        public long AlbumId { get; set; }
        public long GenreId { get; set; }
        public string SourceFilePath { get; set; }
        public string Name { get; set; }
        public int Seconds { get; set; }
        public int Bitrate { get; set; }

        public string StartTime { get; set; }
        public string Duration { get; set; }
    }

    /// <summary>
    /// Flat row that carries artist and album names inline. Its ArtistId and AlbumId are int, while
    /// the Db classes use long ids.
    /// </summary>
    [Serializable]
    [DataContract]
    public class TrackInMemDbItem
    {
        [DataMember]
        public long TrackId { get; set; }

        //artist
        [DataMember]
        public int ArtistId { get; set; }

        [DataMember]
        public string ArtistName { get; set; }

        //album
        [DataMember]
        public int AlbumId { get; set; }

        [DataMember]
        public string AlbumName { get; set; }

        [DataMember]
        public long AlbumHash { get; set; }

        [DataMember]
        public string SourceFilePath { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int Seconds { get; set; }

        [DataMember]
        public int Bitrate { get; set; }

        [DataMember]
        public string StartTime { get; set; }

        [DataMember]
        public string Duration { get; set; }
    }

    /// <summary>
    /// used to have additional data without breaking old interface
    /// </summary>
    [Serializable]
    [DataContract]
    public class TrackInMemDbItem2 : TrackInMemDbItem
    {
        /// <summary>
        /// As a derived data contract, these members are serialized after those of
        /// TrackInMemDbItem.
        /// </summary>
        [DataMember]
        public bool HasPreview { get; set; }

        [DataMember]
        public string Genre { get; set; }

        [DataMember]
        public int GenreId{ get; set; }
    }

    /// <summary>
    /// not a data contract; introduces replay gain volume and seekability
    /// </summary>
    public class TrackInMemDbItem3 : TrackInMemDbItem2
    {
        /// <summary>
        /// Replay gain value
        /// </summary>
        public int? ReplayGainVolume { get; set; }

        public bool Seekable { get; set; }
    }
}
