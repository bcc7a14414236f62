/*
 * Describes one library track as a data contract and derives ids, keys and text forms from its
 * fields. An album string may carry a numeric hash before an "#anon#" marker; GetAlbumName and
 * GetAlbumHash split it into its display text and that number. SetTrackIdFromPath builds a 64-bit
 * TrackID from two 32-bit MD5-based hashes, one of the folder name and one of the file name. The
 * other members render the track as XML, JSON or tab-separated lines, as cached string keys, or as
 * an MD5 Guid over selected fields.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System;

namespace Syvolio.HomeDJ.ServiceModel
{
    [DataContract]
    public class Track
    {
        /// <summary>
        /// Returns the text after the first "#anon#", or the album unchanged when there is no
        /// marker; null or empty gives an empty string. Example: "12345#anon#Live" yields "Live".
        /// </summary>
        public static string GetAlbumName(string album)
        {
            if(string.IsNullOrEmpty(album))
                return string.Empty;

            int ix = album.IndexOf("#anon#");
            if (ix >= 0)
                return album.Substring(ix + "#anon#".Length);

            return album;
        }

        /// <summary>
        /// Parses the text before the first "#anon#" as a long, so "12345#anon#Live" yields 12345.
        /// Null, empty or unmarked albums give -1, and a prefix that is not a number makes
        /// long.Parse throw.
        /// </summary>
        public static long GetAlbumHash(string album)
        {
            if (string.IsNullOrEmpty(album))
                return -1;

            int ix = album.IndexOf("#anon#");
            if (ix >= 0)
                return long.Parse(album.Substring(0, ix));

            return -1;
        }

        /// <summary>
        /// Takes the first four MD5 bytes of the UTF-8 text, lowest byte first, as a uint. The
        /// value depends only on the string, so ids built from it match across runs and machines.
        /// </summary>
        private static uint StableHash(string s)
        {
            using (MD5 md5Hash = MD5.Create())
            {
                byte[] b = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(s));
                return (uint)(b[0] | (b[1] << 8) | (b[2] << 16) | (b[3] << 24));
            }
        }

        /// <summary>
        /// Only the last folder name and the file name count; the extension is dropped and "_final"
        /// and "_toprocess" are removed. So "a/Rock/song_final.mp3" and "b/Rock/song.ogg" get the
        /// same id. The folder hash fills the upper 32 bits and the file hash the lower 32. When
        /// the folder hash is 0x80000000 or more, the cast gives a negative TrackID. Any exception,
        /// such as from a null path, is swallowed and leaves TrackID unchanged.
        /// </summary>
        public void SetTrackIdFromPath(string path)
        {
            try
            {
                UInt64 directoryHash = StableHash(Path.GetFileName(Path.GetDirectoryName(path)));

                UInt64 fileHash = StableHash(Path.GetFileNameWithoutExtension(path).Replace("_final",string.Empty).Replace("_toprocess", string.Empty));

                UInt64 hash = (directoryHash << 32) + fileHash;

                TrackID = (long)hash;
            }
            catch
            {
            }
        }

        /// <summary>
        /// The listed text fields start empty and the numbers start at zero. Type, Name, FilePath,
        /// StartTime, PUID, Data and SourceFilePath stay null.
        /// </summary>
        public Track()
        {
            Album = "";
            AlbumID = 0L;
            Artist = "";
            Composer = "";
            Conductor = "";
            Genre = "";
            Lyricist = "";
            Mood = "";
            Orchestra = "";
            Publisher = "";
            Duration = "";
            TrackNumber = 0;
            Year = 0;
        }

        /// <summary>
        /// Null becomes an empty string; any other value loses leading and trailing white space.
        /// </summary>
        public static string Trim(string str)
        {
            if (str != null)
                str = str.Trim();
            else
                return string.Empty;
            return str;
        }

        /// <summary>
        /// Ranking
        /// </summary>
        protected int rank { get; private set; }

        [DataMember]
        public long TrackID { get; set; }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Artist { get; set; }

        [DataMember]
        public string Album { get; set; }

        [DataMember]
        public long AlbumID { get; set; }

        [DataMember]
        public string FilePath { get; set; }

        [DataMember]
        public int Year { get; set; }

        [DataMember]
        public string Genre { get; set; }

        [DataMember]
        public string Publisher { get; set; }

        [DataMember]
        public int TrackNumber { get; set; }

        [DataMember]
        public bool IsActive { get; set; }

        [DataMember]
        public int Seconds { get; set; }

        [DataMember]
        public long Length { get; set; }

        [DataMember]
        public int Bitrate { get; set; }

        [DataMember]
        public string StartTime { get; set; }

        [DataMember]
        public string Duration { get; set; }

        [DataMember]
        public string Composer { get; set; }

        [DataMember]
        public string Orchestra { get; set; }

        [DataMember]
        public string Lyricist { get; set; }

        [DataMember]
        public string Conductor { get; set; }

        [DataMember]
        public string Mood { get; set; }

        [DataMember]
        public long Modified { get; set; }

        [DataMember]
        public long Added { get; set; }

        [DataMember]
        public string PUID { get; set; }

        [DataMember]
        public string Data { get; set; }

        [DataMember]
        public string SourceFilePath { get; set; }

        public string ToXml()
        {
            return Enterprise.Serialization.XmlSerializer.Serialize(this);
        }

        public string ToJson()
        {
            // Uses the runtime type, so a derived instance is written with its own contract. The
            // UTF-8 JSON is followed by a newline, so repeated calls yield one object per line.
            DataContractJsonSerializer ser = new DataContractJsonSerializer(this.GetType());
            using (MemoryStream stream = new MemoryStream())
            {
                ser.WriteObject(stream, this);
                stream.Position = 0;

                return Encoding.UTF8.GetString(stream.ToArray()) + "\n";
            }
        }


        public override string ToString()
        {
            // Joins 22 fields with tabs in a fixed order, from TrackID to Added. StartTime,
            // Duration, PUID, Data and SourceFilePath are left out, and a value that contains a
            // tab adds a column.
            return TrackID.ToString() + "\t"
                + Type + "\t"
                + Name + "\t"
                + Artist + "\t"
                + Album + "\t"
                + AlbumID.ToString() + "\t"
                + FilePath + "\t"
                + Year.ToString() + "\t"
                + Genre + "\t"
                + Publisher + "\t"
                + TrackNumber.ToString() + "\t"
                + IsActive.ToString() + "\t"
                + Seconds.ToString() + "\t"
                + Length.ToString() + "\t"
                + Bitrate.ToString() + "\t"
                + Composer + "\t"
                + Orchestra + "\t"
                + Lyricist + "\t"
                + Conductor + "\t"
                + Mood + "\t"
                + Modified.ToString() + "\t"
                + Added.ToString();
        }

        public string ToMobileString()
        {
            // Joins 12 fields with tabs in a different order from ToString: AlbumID follows
            // Bitrate and PUID comes last. A reader of one format cannot use the other's column
            // positions.
            return TrackID.ToString() + "\t"
                + Type + "\t"
                + Name + "\t"
                + Artist + "\t"
                + Album + "\t"
                + Year.ToString() + "\t"
                + Genre + "\t"
                + TrackNumber.ToString() + "\t"
                + Seconds.ToString() + "\t"
                + Bitrate.ToString() + "\t"
                + AlbumID.ToString() + "\t"
                + PUID;
        }

        /// <summary>
        /// The key is built on the first call and cached, so later edits to these fields are not
        /// reflected. Example: Artist "A", Album "B", Name "C", Genre "Pop", Year 1999, TrackNumber
        /// 3, Seconds 200 and AlbumID 7 give "A_B_C_Pop_1999_3_200_7".
        /// </summary>
        private string _joinKey;
        public string JoinKey()
        {
            if (_joinKey == null)
            {
                _joinKey = string.Format("{0}_{1}_{2}_{3}_{4}_{5}_{6}_{7}", Artist, Album, Name, Genre, Year, TrackNumber, Seconds, AlbumID);
            }
            return _joinKey;
        }

        /// <summary>
        /// Cached on the first call like JoinKey. It holds only Artist, Album and Name, so tracks
        /// that differ only in other fields share a key.
        /// </summary>
        private string _key;
        public string GetKey()
        {
            if (_key == null)
            {
                _key = Artist + "_" + Album + "_" + Name;
            }
            return _key;
        }

        /// <summary>
        /// builds a MD5 hash for entire track object
        /// </summary>
        /// <returns></returns>
        public Guid ToHash()
        {
            using (MD5 md5Hash = MD5.Create())
            {
                // The 16 MD5 bytes of these ten pipe-joined fields become the Guid directly. Equal
                // values in them give the same Guid whatever TrackID, paths or other fields hold.
                string line = string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}|{9}", Name, Artist, Album, Genre, TrackNumber, Seconds, Type, Year, Length, Mood);
                return new Guid(md5Hash.ComputeHash(Encoding.UTF8.GetBytes(line)));
            }
        }

    }
}
