/*
 * LetterItem pairs a letter string with a count; LetterResponse wraps an array of them and adds
 * its own count under "c".
 */
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.ServiceModel.Mobile
{
    [DataContract]
    public class LetterItem
    {
        [DataMember]
        public string Letter { get; set; }
        [DataMember]
        public int Count { get; set; }
    }

    [DataContract]
    public class LetterResponse : WebResponse<LetterItem[]>
    {
        [DataMember(Name = "c")]
        public int Count;
    }
}
