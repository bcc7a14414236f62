using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.ServiceModel
{
    /// <summary>
    /// Represents various metadata on the track we are streaming
    /// </summary>
    [DataContract]
    public class StreamFileInfo
    {
        public StreamFileInfo()
        {
            Artist = string.Empty;
            Album = string.Empty;
            Title = string.Empty;
            ContentType = string.Empty;
            FileExtension = string.Empty;
            OutFile = string.Empty;
            ErrorMessage = string.Empty;
            ErrorType = string.Empty;
        }

        /// <summary>
        /// Track to stream Token.
        /// </summary>
        [DataMember]
        public string Token { get; set; }

        /// <summary>
        /// Track's artist name
        /// </summary>
        [DataMember]
        public string Artist { get; set; }

        /// <summary>
        /// Track's album name
        /// </summary>
        [DataMember]
        public string Album { get; set; }

        /// <summary>
        /// Song name (title)
        /// </summary>
        [DataMember]
        public string Title { get; set; }

        /// <summary>
        /// Quality of the track, expressed in kilobits per seconds
        /// </summary>
        [DataMember]
        public int Quality { get; set; }

        [DataMember]
        public HttpStatusCode HttpStatusCode { get; set; }

        /// <summary>
        /// Mime-type, equivalent of file format
        /// </summary>
        [DataMember]
        public string ContentType { get; set; }

        /// <summary>
        /// Requested start position in the stream
        /// </summary>
        [DataMember]
        public long StartPos { get; set; }

        /// <summary>
        /// Size of the file to be streamed
        /// </summary>
        [DataMember]
        public int FileSize { get; set; }

        /// <summary>
        /// Size of various tags (ID3, or same other embedded meta)
        /// </summary>
        [DataMember]
        public int TagSize { get; set; }

        /// <summary>
        /// File extension of the song to be streamed
        /// </summary>
        [DataMember]
        public string FileExtension { get; set; }

        /// <summary>
        /// Specified transcoding target bitrate
        /// </summary>
        [DataMember]
        public int TargetBitrate { get; set; }

        /// <summary>
        /// Actual CBR (if any) checked on the track (some tracks do not have CBR bitrate)
        /// </summary>
        [DataMember]
        public int FileCbr { get; set; }

        /// <summary>
        /// Output file
        /// </summary>
        [DataMember]
        public string OutFile { get; set; }

        /// <summary>
        /// Completion indicator.
        /// </summary>
        [DataMember]
        public bool IsComplete { get; set; }
        /// <summary>
        /// Uploading indicator.
        /// </summary>
        [DataMember]
        public bool IsUploading { get; set; }

        /// <summary>
        /// It means that file was added to database but has not been analyzed yet
        /// </summary>
        [DataMember]
        public bool NotReady { get; set; }

        /// <summary>
        /// Error message if any.
        /// </summary>
        [DataMember]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Exception type if any.
        /// </summary>
        [DataMember]
        public string ErrorType { get; set; }

        /// <summary>
        /// Returns true if output (i.e. transcoded) file is in OGG format
        /// </summary>
        /// <returns></returns>
        public bool IsOgg()
        {
            return OutFile.EndsWith(".ogg");
        }

        public override string ToString()
        {
            return JsonSerializer.Serialize<StreamFileInfo>(this);
        }

        public static StreamFileInfo Parse(string json)
        {
            return JsonSerializer.Deserialize<StreamFileInfo>(json);
        }
    }
}
