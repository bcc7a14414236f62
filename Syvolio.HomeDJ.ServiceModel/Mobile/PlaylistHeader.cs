/*
 * Full playlist header contract used by the header sync request and response, carrying owner,
 * identity, type, shuffle and gapless flags, seed, display names, dates, play stats and mix
 * settings.
 */
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.ServiceModel.Mobile
{

    [DataContract]
    public class PlaylistHeader
    {
        [DataMember(Name="u")]
        public string UserName;
        [DataMember(Name="id")]
        public long Id;
        [DataMember(Name="n")]
        public string Name;
        [DataMember(Name="t")]
        public int PlaylistType;
        [DataMember(Name="sh")]
        public bool IsShuffled;
        [DataMember(Name="gp")]
        public bool IsGapless;
        [DataMember(Name="sd")]
        public long SeedId;
        [DataMember(Name="st")]
        public int SeedType;
        [DataMember(Name="ar")]
        public string ArtistName;
        [DataMember(Name="al")]
        public string AlbumName;
        [DataMember(Name="ah")]
        public long AlbumHash;
        [DataMember(Name = "g")]
        public string GenreName;
        /// <summary>
        /// Dates are long values under "crd", "chd" and "cchd"; PlaylistDates uses its own keys "h"
        /// and "c" for header and content changed dates.
        /// </summary>
        [DataMember(Name="crd")]
        public long CreatedDate;
        [DataMember(Name="chd")]
        public long ChangedDate;
        [DataMember(Name="cchd")]
        public long ContentChangedDate;
        [DataMember(Name="pd")]
        public long PlayDate;
        [DataMember(Name="pc")]
        public int PlayCount;
        [DataMember(Name="ms")]
        public int MixStyle;
        [DataMember(Name="mc")]
        public int MixVariety;
        [DataMember(Name="mg")]
        public bool IsMixGenre;
        /// <summary>
        /// ServerId uses "sid", the key that PlaylistDTO uses for SeedId.
        /// </summary>
        [DataMember(Name="sid")]
        public long ServerId;

    }

}
