/*
 * Defines the shapes used in chunked uploads. ChunkFileUploadModel is the data contract SaveChunk
 * receives, carrying header string H and data string D. ChunkFileUploadHeaderModel holds a token
 * or user name, an upload type, a position and a file name, and ChunkFileUploadType lists the
 * kinds of upload.
 */
using System;
using System.Runtime.Serialization;

namespace Syvolio.Privelix.Client.Interfaces.Models
{
    [DataContract]
    public class ChunkFileUploadModel
    {
        [DataMember]
        public string H; // header

        [DataMember]
        public string D; // data
    }

    public class ChunkFileUploadHeaderModel
    {
        public string TokenOrUserName;
        public ChunkFileUploadType Type;
        public long Pos;
        public string FileName;
    }

    public enum ChunkFileUploadType
    {
        Artwork,
        Db3,
        Analysis,
        Replaygain,
        Song,

        Test
    }
}
