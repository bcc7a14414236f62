/*
 * Artist contract with default member names and a ToString for display.
 */
using System;
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.ServiceModel.Mobile
{
    [DataContract]
    public class ArtistOld
    {
        [DataMember]
        public int SongCount { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public char FirstLetter { get; set; }

        public override string ToString()
        {
            // Puts the count first, so SongCount 12 and Name "Jazz" give "12 - Jazz".
            return String.Format("{0} - {1}", SongCount, Name);
        }
    }
}
