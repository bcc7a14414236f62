/*
 * Contract with a question, its answer, a user and an email, serialized under the keys "q", "a",
 * "u" and "e".
 */
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.ServiceModel.Mobile
{

    [DataContract]
    public class PasswordQuestion
    {
        [DataMember(Name = "q")]
        public string Question { get; set; }
        [DataMember(Name = "a")]
        public string Answer { get; set; }
        [DataMember(Name = "u")]
        public string User { get; set; }
        [DataMember(Name = "e")]
        public string EMail { get; set; }
    }
    
}
