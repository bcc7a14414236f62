/*
 * Response with a Status and a question string; Json.NET writes Status as its enum name, not a
 * number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Syvolio.HomeDJ.ServiceModel.Security
{
    public class CheckUserEMailResponse
    {
        [JsonConverter(typeof(StringEnumConverter))]

        public Status Status
        {
            get;
            set;
        }

        public string Question
        {
            get;
            set;
        }
    }
}
