/*
 * Data contract returned after a file upload, reporting an error message, cancellation, a position
 * and a numeric fault code.
 */
using System;
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.Interfaces
{
    [Serializable]
    [DataContract]
    public class FileUploadResponse
    {
        [DataMember]
        public string ErrorMessage { get; set; }

        [DataMember]
        public bool IsCanceled { get; set; }

        [DataMember]
        public long Position { get; set; }

        [DataMember]
        public int FaultCode { get; set; }
    }
}
