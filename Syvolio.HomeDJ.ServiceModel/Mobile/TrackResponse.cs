/*
 * A web reply holding an array of tracks, serialized under the short data-contract name "r".
 */
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.ServiceModel.Mobile
{
    [DataContract(Name = "r")]
    public class TrackResponse : WebResponse<Track[]>
    {
    }

    public enum OrderByEnum
    {
    }

    public enum ArtworkInfoTypes
    {
    }
}
