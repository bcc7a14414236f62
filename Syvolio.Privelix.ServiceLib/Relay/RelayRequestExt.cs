using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.ServiceModel;

namespace Syvolio.Privelix.ServiceLib.Relay
{
    public static class RelayRequestExt
    {
        /// <summary>A command frame of the TCP relay: the request's JSON encrypted with Sec1, as the replies are.</summary>
        public static RelayRequest Decode(this RelayRequest instance, byte[] data)
        {
            return JsonSerializer.Deserialize<RelayRequest>(new Crypto(Class1.Sec1).DecryptToByte(data));
        }

        /// <summary>The command's arguments, sent as JSON in the request's data.</summary>
        public static T Decode<T>(this RelayRequest instance)
        {
            return JsonSerializer.Deserialize<T>(instance.Data);
        }
    }
}
