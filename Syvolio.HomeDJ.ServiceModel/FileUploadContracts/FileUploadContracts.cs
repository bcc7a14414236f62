using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Syvolio.HomeDJ.ServiceModel.FileUploadContracts
{
    /// <summary>
    /// Streamed upload message of IFileStreamingService: the encrypted header travels in
    /// FileInfo, the file itself is the message body.
    /// </summary>
    [MessageContract]
    public class FileUploadRequest
    {
        [MessageHeader(MustUnderstand = true)]
        public Guid RequestId { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public string FileInfo { get; set; }

        [MessageBodyMember(Order = 1)]
        public Stream FileByteStream { get; set; }
    }

    [DataContract]
    public class FileUploadRequestHeader
    {
        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string OutFile { get; set; }

        [DataMember]
        public long StartPos { get; set; }

        [DataMember]
        public string Token { get; set; }
    }

    /// <summary>
    /// AUTH header of the HTTP uploads (sent as Newtonsoft JSON, encrypted).
    /// </summary>
    public class FileUploadHeader
    {
        public FileUploadHeader()
        {
            Values = new Dictionary<string, string>();
        }

        public DateTime Timestamp { get; set; }
        public string UserOrToken { get; set; }
        public string AuthToken { get; set; }
        public Dictionary<string, string> Values { get; set; }
    }

    [Serializable]
    public class FileUploadException : Exception
    {
        public FileUploadException(string message) : base(message) { }
    }
}
