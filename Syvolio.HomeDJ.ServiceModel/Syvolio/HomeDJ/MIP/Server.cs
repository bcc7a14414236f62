/*
 * Reports counts of tracks, mixable songs and songs to validate, plus a status text, as a data
 * contract.
 */
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.MIP {
	[DataContract]
	public class ServerState
	{
		[DataMember]
		public int TrackCount { get; set; }
		[DataMember]
		public int MixableSongs { get; set; }
		[DataMember]
		public int SongsToValidate { get; set; }
		[DataMember]
		public string Status { get; set; }
	}
}
