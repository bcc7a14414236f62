/*
 * Encrypts request payloads with Crypto. Login info is serialized to JSON bytes and encrypted
 * twice, first with the Sec2 key string and then with Sec1. An upload header is serialized to
 * JSON, encrypted with SecStream and returned as Base64.
 */
using Syvolio.HomeDJ.Model.Security;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.ServiceModel.FileUploadContracts;

namespace Syvolio.HomeDJ.Configuration
{
    public static class LoginInfoEncryptionExt
    {
        public static byte[] EncryptToByte(this LoginInfo instance)
        {
            byte[] bytes = JsonSerializer.SerializeToBytes(instance);
            byte[] clear = new Crypto(Class1.Sec2).Encrypt(bytes);
            return new Crypto(Class1.Sec1).Encrypt(clear);
        }
    }

    public static class FileUploadRequestHeaderExt
    {
        public static string Encrypt(this FileUploadRequestHeader instance)
        {
            return new Crypto(Class1.SecStream).EncryptToBase64(JsonSerializer.Serialize(instance));
        }
    }
}
