using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.ServiceModel.RelayContracts;

namespace Syvolio.HomeDJ.Extensions
{
    public static class WebSocketCommandExt
    {
        /// <summary>A command frame of the WebSocket relay: the command's JSON encrypted with <paramref name="key"/>.</summary>
        public static WebSocketCommand FromBytes(this WebSocketCommand instance, byte[] data, string key)
        {
            return JsonSerializer.Deserialize<WebSocketCommand>(new Crypto(key).DecryptToByte(data));
        }
    }

    public static class WebSocketResponseExt
    {
        /// <summary>The reply frame: the response's JSON encrypted with Sec2, as the commands are.</summary>
        public static byte[] ToByteArray(this WebSocketResponse instance)
        {
            return new Crypto(Class1.Sec2).Encrypt(JsonSerializer.SerializeToBytes(instance));
        }

        /// <summary>Puts the command's result in the reply, as JSON.</summary>
        public static void SetData<T>(this WebSocketResponse instance, T value)
        {
            instance.Data = JsonSerializer.SerializeToBytes(value);
        }
    }
}
