/*
 * Holds the shared data types of the service model. Most of them are plain property bags exchanged
 * as data contracts. Alongside them are two enum-to-string helpers, a JSON helper built on
 * DataContractJsonSerializer, and a playlist reader. M3U is the only class with real behavior: its
 * path constructor reads a playlist through Enterprise.SourceFile with an optional credential,
 * then fills Lines, FullPath, Title and ItemPaths with absolute entry paths. JsonSerializer's
 * methods are static and keep no state, and each call builds its own serializer for the requested
 * type.
 */
namespace Syvolio.HomeDJ.ServiceModel
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Collections.Generic;
    using System.Text;
    using System.Xml.Linq;
    using System.Net;

    /// <summary>
    /// A MemoryStream for artwork bytes that also carries an IsDefault flag. Each constructor
    /// passes straight to the matching MemoryStream overload, so capacity and writability follow
    /// MemoryStream's rules.
    /// </summary>
    public class ArtworkStream : MemoryStream
    {
        public ArtworkStream() { }
        public ArtworkStream(byte[] buffer) : base(buffer) { }
        public ArtworkStream(int capacity) : base(capacity) { }
        public ArtworkStream(byte[] buffer, bool writable) : base(buffer, writable) { }

        public bool IsDefault { get; set; }
    }

    public static class BitrateAlgorithmEnumExtentions
    {
        /// <summary>
        /// Maps each bitrate mode to its label. Any value outside the four named cases, such as an
        /// integer cast to the enum, falls back to "ABR", the same text ABR itself gives.
        /// </summary>
        public static string GetString(this BitrateAlgorithmEnum value)
        {
            switch (value)
            {
                case BitrateAlgorithmEnum.ABR: return "ABR";
                case BitrateAlgorithmEnum.VBR: return "VBR";
                case BitrateAlgorithmEnum.CBR: return "CBR";
                case BitrateAlgorithmEnum.Original: return "Original";
                default: return "ABR";
            }
        }
    }

    public class CloudDriveAuthenticationResult
    {
        public bool IsSuccess { get; set; }
        public string Id { get; set; }
        public string ErrorMessage { get; set; }
        public bool IsFromWeb { get; set; }

    }
    /// <summary>
    /// Carries one cloud stream request: source and target bit depth and sample rate, output
    /// extension, cue range and the five file name strings CtlFile through RunningFile. It holds no
    /// logic, so keeping source and target values consistent is up to whoever fills it.
    /// </summary>
    public class CloudStreamRequest
    {
        public Guid CloudId { get; set; }
        public int ClientId { get; set; }
        public string AccessToken { get; set; }
        public string EMail { get; set; }
        public Int64 TrackId { get; set; }
        public Guid MediaInfoId { get; set; }
        public Guid Token { get; set; }
        public CloudStreamRequestProvider Provider { get; set; }

        public int SourceBitDepth { get; set; }
        public int TargetBitDepth { get; set; }

        public int SourceSampleRate { get; set; }
        public int TargetSampleRate { get; set; }

        public int SourceBitrate { get; set; }

        public string OutputExt { get; set; }

        public string RemoteFilePath { get; set; }

        public int Quality { get; set; }
        public int ReplayGain { get; set; }

        public TimeSpan CueStart { get; set; }
        public TimeSpan CueDuration { get; set; }

        public string FileName { get; set; }

        public string ResponseMessage { get; set; }

        public int DurationMs { get; set; }
        public long FileLength { get; set; }

        public string CtlFile { get; set; }
        public string MediaFile { get; set; }
        public string DoneFile { get; set; }
        public string ErrFile { get; set; }
        public string RunningFile { get; set; }

        public bool Seekable { get; set; }

        public long TargetFileLength { get; set; }

    }

    public static class CodecEnumEnumExtentions
    {
        /// <summary>
        /// Returns the extension text for a codec without a leading dot. FLAC24 shares "flac" with
        /// FLAC, so the result can't tell the two apart, and unknown values fall back to "mp3".
        /// </summary>
        public static string GetString(this CodecEnum value)
        {
            switch (value)
            {
                case CodecEnum.MP3: return "mp3";
                case CodecEnum.OGG: return "ogg";
                case CodecEnum.FLAC: return "flac";
                case CodecEnum.FLAC24: return "flac";
                default: return "mp3";
            }
        }
    }

    public class Creative
    {
        public Guid Id { get; set; }
        public MemoryStream Stream { get; set; }
    }
    public class CloudFileItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public long Size { get; set; }
        public int Count { get; set; }
        public string Path { get; set; }
        public bool IsSelected { get; set; }

        public bool IsFolder { get; set; }
        public DateTime ModifiedDate { get; set; }
        public bool IsDeleted { get; set; }
        public string ParentID { get; set; }
    }
    [global::System.Serializable]
    public class BatchAlreadyQueuedException : Exception
    {
        public BatchAlreadyQueuedException() { }
        public BatchAlreadyQueuedException(string message) : base(message) { }
        public BatchAlreadyQueuedException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// This protected constructor lets the runtime rebuild the exception from SerializationInfo
        /// when it is deserialized, which goes with the Serializable attribute above the class.
        /// </summary>
        protected BatchAlreadyQueuedException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }

    public class EncRequest
    {
        public String Enc;
    }

    public class EncodedRequest
    {
        public String Key { get; set; }
        public String Value { get; set; }
    }
    [DataContract]
    public class ErrorData
    {
        [DataMember]
        public String Message { get; set; }
        [DataMember]
        public Exception Ex { get; set; }
    }

    [global::System.Serializable]
    public class ErrorEventArgs : EventArgs
    {
        public string Message { get; set; }
        public string CallStack { get; set; }
    }

    [global::System.Serializable]
    [DataContract]
    public class FileUploadResponse2
    {
        [DataMember]
        public string ErrorMessage { get; set; }

        [DataMember]
        public long Position { get; set; }
        [DataMember]
        public int Port { get; set; }
    }

    /// <summary>
    /// Has the same members as FingerPrint, but as public fields, with Data and Print held as
    /// strings instead of byte arrays and with no data contract attributes.
    /// </summary>
    public class FingerPrint3
    {
        public string Artist;
        public string Song;
        public int Seconds;
        public string PUID;
        public string Data;
        public string Print;
        public Guid ID;
    }
    [DataContract]
    public class FingerPrint
    {
        [DataMember]
        public string Artist { get; set; }
        [DataMember]
        public string Song { get; set; }
        [DataMember]
        public int Seconds { get; set; }
        [DataMember]
        public string PUID { get; set; }
        [DataMember]
        public byte[] Data { get; set; }
        [DataMember]
        public byte[] Print { get; set; }
        [DataMember]
        public Guid ID { get; set; }
    }

    public class FingerPrintResponse
    {
        public string HomeDJPrint { get; set; }
        public string Data { get; set; }
        public string Print { get; set; }

        public int Id { get; set; }
    }

    [DataContract]
    public class GenericContract
    {
        [DataMember]
        public string ErrorMessage { get; set; }
        [DataMember]
        public string[] CallStack { get; set; }
        [DataMember]
        public Dictionary<string, String> Attributes { get; set; }
    }
	[DataContract]
	public class GetPlaylistsData
	{
		/// <summary>
		/// No Name is given in these DataMember attributes, so each field is serialized under its
		/// field name exactly as written.
		/// </summary>
		[DataMember]
		public long id;
		[DataMember]
		public string n;
		[DataMember]
		public string u;
		[DataMember]
		public long c;
		[DataMember]
		public int cid;
	}
	public class JsonSerializer
	{
		/// <summary>
		/// Decodes the string as UTF-8 and reads one object of type T. ReadObject runs outside the
		/// try, so malformed JSON throws to the caller. Only a failed cast to T is caught, and then
		/// the method returns default(T), which is null for classes and zero for numbers.
		/// </summary>
		public static T Deserialize<T>(string jsonString)
		{
			T returnObject = default(T);
			using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString)))
			{
				var dc = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(T));
				object objResponse = dc.ReadObject(stream);
				try
				{
					returnObject = (T)objResponse;
				}
				catch
				{
				}
			}
			return returnObject;
		}
		/// <summary>
		/// Works like the string overload but reads the given bytes directly, skipping the UTF-8
		/// step. Parse errors still reach the caller.
		/// </summary>
		public static T Deserialize<T>(byte[] jsonBytes)
		{
			T returnObject = default(T);
			using (MemoryStream stream = new MemoryStream(jsonBytes))
			{
				var dc = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(T));
				object objResponse = dc.ReadObject(stream);
				try
				{
					returnObject = (T)objResponse;
				}
				catch
				{
				}
			}
			return returnObject;
		}

		/// <summary>
		/// Here the try also wraps ReadObject, so a malformed file yields default(T) instead of an
		/// exception. A missing or locked file still throws from File.OpenRead, which runs before
		/// the try.
		/// </summary>
		public static T DeserializeFromFile<T>(string filePath)
		{
			T returnObject = default(T);
			using (var reader = System.IO.File.OpenRead(filePath))
            {
				var dc = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(T));
                try
                {
					returnObject = (T)dc.ReadObject(reader);
                }
                catch
                {
                }
            }
			return returnObject;
		}
		/// <summary>
		/// Writes o into a memory buffer and decodes the bytes as UTF-8 text. The contract comes
		/// from the declared type T, not from the runtime type of o.
		/// </summary>
		public static string Serialize<T>(T o)
		{
			var dc = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(T));
			using (MemoryStream stream = new MemoryStream())
			{
				dc.WriteObject(stream, o);
				return Encoding.UTF8.GetString(stream.ToArray());
			}

		}
		/// <summary>
		/// Calls Enterprise.FileUtils.Delete on the path first, then opens the path with
		/// OpenOrCreate and shared read/write access and writes the JSON into it.
		/// </summary>
		public static void SerializeToFile<T>(string filePath, T o)
		{
			var dc = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(T));
			Enterprise.FileUtils.Delete(filePath);
			using (var writer = System.IO.File.Open(filePath,  System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite))
			{
				dc.WriteObject(writer, o);
			}

		}
		/// <summary>
		/// Same as Serialize but returns the UTF-8 bytes instead of converting them to a string.
		/// </summary>
		public static byte[] SerializeToBytes<T>(T o)
		{
			var dc = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(T));
			using (MemoryStream stream = new MemoryStream())
			{
				dc.WriteObject(stream, o);
				return stream.ToArray();
			}
		}
	}
    [DataContract]
    public class M3U
    {
        /// <summary>
        /// Leaves every property null; only the path constructors read a file.
        /// </summary>
        public M3U()
        {

        }

        public M3U(string m3uPath): this(m3uPath, null)
        {
            
        }
        /// <summary>
        /// Chooses the parser by extension, ignoring case. "a.WPL" goes to the XML reader, while
        /// every other extension, including .m3u and .m3u8, goes to the line reader. A path with no
        /// extension gets "" from GetExtension and also takes the line path. The credential is
        /// stored before either reader runs, because both open the file through ReadSourceLines,
        /// which uses it.
        /// </summary>
        public M3U(string m3uPath, NetworkCredential credential)
        {
            sourceCredential = credential;
            if (Path.GetExtension(m3uPath).ToLower() == ".wpl")
                GetFromStream(m3uPath);
            else
                LoadSongPathList(m3uPath);
        }
        [DataMember]
        public string[] Lines { get;set; }
        [DataMember]
        public string FullPath { get; set; }
        [DataMember]
        public string[] ItemPaths { get; set; }
        [DataMember]
        public string Title { get; set; }

        /// <summary>
        /// Has no DataMember attribute, so it is never serialized, and a deserialized M3U carries
        /// no credential.
        /// </summary>
        private NetworkCredential sourceCredential;

        /// <summary>
        /// Returns every line of the file, blank ones included. The true flag lets a byte order
        /// mark at the start override the given encoding, so a UTF-8 file with a BOM is read as
        /// UTF-8 even when Encoding.Default is passed.
        /// </summary>
        private string[] ReadSourceLines(string path, Encoding encoding)
        {
            using (var fs = Enterprise.SourceFile.OpenRead(path, sourceCredential))
            using (var r = new StreamReader(fs, encoding, true))
            {
                var lines = new List<string>();
                string line;
                while ((line = r.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                return lines.ToArray();
            }
        }

        private void LoadSongPathList(string m3uPath)
        {
            // dir is the playlist folder after Enterprise.Utilities.GetUNCPath. Relative entries
            // are resolved against it, not against the process working directory.
            var dir = Enterprise.Utilities.GetUNCPath(Path.GetDirectoryName(m3uPath));
            FullPath = Path.GetFullPath(dir + Path.DirectorySeparatorChar + Path.GetFileName(m3uPath));

            Title = Path.GetFileNameWithoutExtension(m3uPath);

            // Only the .m3u8 extension, in any case, is read as UTF-8. Other extensions use
            // Encoding.Default unless the file starts with a byte order mark.
            if (m3uPath.ToLower().EndsWith(".m3u8"))
                Lines = ReadSourceLines(FullPath, Encoding.UTF8);
            else
                Lines = ReadSourceLines(FullPath, Encoding.Default);


            // Drops lines that start with '#' and lines that are empty or only whitespace. The '#'
            // test runs on the untrimmed line, so " #x" stays as an entry. Entries keep their file
            // order, and duplicates are kept.
            ItemPaths = Lines.Where(m => (!m.StartsWith("#")) && (m.Trim().Length > 0)).ToArray();

            // Relative entries are joined to dir and normalized: with dir equal to C:\Music, the
            // entry "..\Pop\a.mp3" becomes C:\Pop\a.mp3. For rooted entries, only the folder goes
            // through GetUNCPath, and the file name is kept as written.
            for (var i = 0; i < ItemPaths.Length; i++)
                if (!Path.IsPathRooted(ItemPaths[i]))
                    ItemPaths[i] = Path.GetFullPath(dir + Path.DirectorySeparatorChar + ItemPaths[i]);
                else
                    ItemPaths[i] = Enterprise.Utilities.GetUNCPath(Path.GetDirectoryName(ItemPaths[i])) + Path.DirectorySeparatorChar + Path.GetFileName(ItemPaths[i]);
        }

        /// <summary>
        /// Replaces the five predefined XML entities with their characters. A null input comes back
        /// as null, and other entities, such as numeric ones, are left unchanged.
        /// </summary>
        public static string UnEscape(string content)
        {
            if (content == null)
                return content;

            return content.Replace("&amp;", "&").Replace("&apos;", "'").Replace("&quot;", "\"").Replace("&gt;", ">").Replace("&lt;", "<");
        }

        /// <summary>
        /// Reads a Windows Media playlist by joining the file's UTF-8 lines back with newlines and
        /// parsing them as XML. The root must be named smil, otherwise Element returns null and the
        /// next line throws NullReferenceException. A missing head element throws as well.
        /// </summary>
        private void GetFromStream(string wplPath)
        {
            var ItemPathsList = new List<string>();
            var baseDir = Enterprise.Utilities.GetUNCPath(Path.GetDirectoryName(wplPath));
            FullPath = Path.GetFullPath(baseDir + Path.DirectorySeparatorChar + Path.GetFileName(wplPath));

            Lines = ReadSourceLines(FullPath, Encoding.UTF8);

            var xm = System.Xml.Linq.XDocument.Parse(String.Join(Environment.NewLine, Lines)).Element("smil");
            var head = xm.Element("head");
            // The string cast gives null when there is no title element, so Title becomes ""
            // rather than null. The line reader, by contrast, takes Title from the file name.
            Title = (string)head.Element("title") ?? "";

            // Only media elements under body/seq are read, in document order, and any without a
            // src attribute are skipped.
            var media = xm.Elements("body").Elements("seq").Elements("media");
            foreach (var playlistItem in media)
                if (playlistItem.Attribute("src") != null)
                {
                    var item = UnEscape(playlistItem.Attribute("src").Value);
                    // Follows the same path rule as LoadSongPathList: a relative src is resolved
                    // against the playlist folder, and a rooted src has only its folder passed
                    // through GetUNCPath.
                    if (!Path.IsPathRooted(item))
                        ItemPathsList.Add(Path.GetFullPath(baseDir + Path.DirectorySeparatorChar + item));
                    else
                        //e.g. UNC paths
                        ItemPathsList.Add(Enterprise.Utilities.GetUNCPath(Path.GetDirectoryName(item)) + Path.DirectorySeparatorChar + Path.GetFileName(item));
                }

            ItemPaths = ItemPathsList.ToArray();
        }
    }
	[DataContract]
	public class ConnectionStatusInfo
	{
		/// <summary>
		/// Derived and not a data member, so it isn't serialized, and a receiver gets it by
		/// recomputing from ConnectionType. A value of 2 gives true, while 0 or any negative value
		/// gives false.
		/// </summary>
		public bool Ok
		{
			get
			{
				return ConnectionType > 0;
			}
		}
		[DataMember]
		public int ConnectionType { get; set; }
		[DataMember]
		public int Port { get; set; }
		[DataMember]
		public string ExternalIP { get; set; }

		[DataMember]
		public string LocalIP { get; set; }

		[DataMember]
		public string GatewayIP { get; set; }
		[DataMember]
		public int WindowsFirewallStatus { get; set; }
		[DataMember]
		public bool GatewayFirewallStatus { get; set; }
		[DataMember]
		public bool GatewayBehindAnother { get; set; }
		[DataMember]
		public bool GatewayPortAnotherIP { get; set; }

		[DataMember]
		public string GatewayBehindAnotherIP { get; set; }

		[DataMember]
		public string OtherPCIp { get; set; }

		[DataMember]
		public string ServiceStatus { get; set; }

	}
	[DataContract]
	public class DTOBase
	{

		[DataMember]
		public string Token { get; set; }
	}

	[DataContract]
    public class MixResult
    {
        [DataMember]
        public Guid MixID;
        [DataMember]
        public String Artist;
        [DataMember]
        public String Album;
        [DataMember]
        public String Title;
        [DataMember]
        public int Seconds;

        [DataMember]
        public long Length;

        /// <summary>
        /// Joins artist, album and title with underscores. Null parts become empty, so Artist null,
        /// Album "Live", Title "Intro" gives "_Live_Intro". The method is virtual, so a subclass
        /// can build a different key.
        /// </summary>
        public virtual string GetKey()
        {
            return Artist + "_" + Album + "_" + Title;
        }
    }

    /// <summary>
    /// Each member is serialized under the short Name in its DataMember. Renaming a property keeps
    /// the serialized form unchanged, but changing a Name breaks reading data written with the old
    /// name.
    /// </summary>
    [DataContract]
    public class Playlist
    {
        [DataMember(Name="id")]
        public string Id { get; set; }
        [DataMember(Name = "n")]
        public string Name { get; set; }
        [DataMember(Name = "t")]
        public int Type { get; set; }
        [DataMember(Name = "md")]
        public Int64 ModifyDate { get; set; }
        [DataMember(Name="is")]
        public bool IsShuffled { get; set; }
        [DataMember(Name = "ig")]
        public bool IsGapless { get; set; }
        [DataMember(Name="sid")]
        public Int64 SeedId { get; set; }
        [DataMember(Name="st")]
        public int SeedType { get; set; }
        [DataMember(Name = "cd")]
        public Int64 CreateDate { get; set; }
        [DataMember(Name = "pd")]
        public Int64 PlayDate { get; set; }
        [DataMember(Name = "pc")]
        public int PlayCount { get; set; }
        [DataMember(Name="ms")]
        public int MixStyle { get; set; }
        [DataMember(Name = "mv")]
        public int MixVariety { get; set; }
        [DataMember(Name = "mg")]
        public bool IsMixGenre { get; set; }
        [DataMember(Name = "mra")]
        public int MixRepeatArtist { get; set; }
        [DataMember(Name = "tmp")]
        public bool IsTemp { get; set; }
        [DataMember(Name = "del")]
        public bool IsDeleted { get; set; }

    }
	/// <summary>
	/// Uses the same n, t and md names as Playlist, so both types read the same keys for those
	/// three members, though it does not inherit from Playlist.
	/// </summary>
	[DataContract]
	public class PlaylistBase
	{
		[DataMember(Name = "n")]
		public string Name { get; set; }
		[DataMember(Name = "t")]
		public int Type { get; set; }
		[DataMember(Name = "md")]
		public Int64 ModifyDate { get; set; }
	}


    [DataContract]
    public class PlaylistItem
    { 
        [DataMember] public string Type { get; set; }
        [DataMember] public string Title { get; set; }
        [DataMember] public string ArtistName { get; set; }
        [DataMember] public string AlbumName { get; set; }
        [DataMember] public Int64 AlbumHash { get; set; }
        [DataMember] public int Seconds { get; set; }
        [DataMember] public string StartTime { get; set; }
        [DataMember] public string Duration { get; set; }
        [DataMember] public string FilePath { get; set; }
    }
}
