/*
 * Carries a command, a token and a data string, and serializes itself to JSON that is encrypted
 * and base64-encoded for sending as text.
 */
using System;
using System.Text.Json;
using Syvolio.HomeDJ.Configuration;

namespace Syvolio.HomeDJ.Client.Shared.WSC
{
    public class WebSocketRequest
    {
        public static string CMD_AUTHORIZE = "authorize";
        public string Command { get; set; }
        public Guid Token { get; set; }
        public string Data { get; set; }

        public string Encrypt()
        {
            string json = JsonSerializer.Serialize(this);
            Crypto crypto = new Crypto(Class1.Sec2);
            return crypto.EncryptToBase64(json);
        }
    }
}
