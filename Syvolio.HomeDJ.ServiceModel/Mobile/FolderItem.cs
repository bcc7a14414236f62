/*
 * Folder listing contracts: FolderResponse adds a count to the inherited FolderItem array, and
 * FolderItem carries names, a path and three array fields.
 */
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.ServiceModel.Mobile
{
    [DataContract(Name = "r")]
    public class FolderResponse : WebResponse<FolderItem[]>
    {
        [DataMember(Name = "c")]
        public int Count;
    }

    /// <summary>
    /// Contract name "f", while the response is "r"; members use single-letter keys, and "r" here
    /// is ArtistName, not the response.
    /// </summary>
    [DataContract(Name = "f")]
    public class FolderItem
    {
        [DataMember(Name = "id")]
        public long[] Id { get; set; }

        [DataMember(Name = "n")]
        public string Name { get; set; }

        [DataMember(Name = "r")]
        public string ArtistName { get; set; }

        [DataMember(Name = "l")]
        public string AlbumName { get; set; }
          
        [DataMember(Name = "c")]
        public int[] Stat { get; set; }

        [DataMember(Name = "d")]
        public int[] CreatedDate { get; set; }

        [DataMember(Name = "p")]
        public string Path { get; set; }

       }
}
