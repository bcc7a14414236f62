/*
 * Turns a WebSocketAuthorizationRequest into an encrypted JSON payload and back, as Base64 text or
 * as raw bytes. Encryption applies Class1.Sec2 first and Class1.Sec1 outside, and decryption
 * removes Sec1 and then Sec2. Each Decrypt overload therefore expects the output of the matching
 * Encrypt form.
 */
using System;
using Syvolio.HomeDJ.ServiceModel.RelayContracts;
using Enterprise.Diagnostics;
using Syvolio.HomeDJ.ServiceModel;

namespace Syvolio.HomeDJ.Configuration
{
    public static class WebSocketAuthorizationRequestExt
    {
        public static string Encrypt(this WebSocketAuthorizationRequest instance)
        {
            string json = JsonSerializer.Serialize(instance);

            Crypto crypto = new Crypto(Class1.Sec2);
            string clear = crypto.EncryptToBase64(json);

            Crypto crypto2 = new Crypto(Class1.Sec1);
            string crypted = crypto2.EncryptToBase64(clear);

            return crypted;
        }

        public static byte[] EncryptToByte(this WebSocketAuthorizationRequest instance)
        {
            byte[] bytes = JsonSerializer.SerializeToBytes(instance);

            Crypto crypto = new Crypto(Class1.Sec2);
            byte[] clear = crypto.Encrypt(bytes);

            Crypto crypto2 = new Crypto(Class1.Sec1);
            byte[] crypted = crypto2.Encrypt(clear);

            return crypted;
        }

        /// <summary>
        /// Builds a new request from enc. Any decryption or parse failure is logged and yields null
        /// instead of throwing.
        /// </summary>
        public static WebSocketAuthorizationRequest Decrypt(this WebSocketAuthorizationRequest instance, string enc)
        {
            try
            {
                Crypto crypto = new Crypto(Class1.Sec1);
                string clear = crypto.DecryptFromBase64(enc);

                Crypto crypto2 = new Crypto(Class1.Sec2);
                string json = crypto2.DecryptFromBase64(clear);

                return JsonSerializer.Deserialize<WebSocketAuthorizationRequest>(json);
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Unlike the string overload, failures are not caught here and reach the caller.
        /// </summary>
        public static WebSocketAuthorizationRequest Decrypt(this WebSocketAuthorizationRequest instance, byte[] enc)
        {
            Crypto crypto = new Crypto(Class1.Sec1);
            byte[] clear = crypto.DecryptToByte(enc);

            Crypto crypto2 = new Crypto(Class1.Sec2);
            byte[] json = crypto2.DecryptToByte(clear);

            return JsonSerializer.Deserialize<WebSocketAuthorizationRequest>(json);
        }
    }
}
