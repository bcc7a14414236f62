/*
 * Registers and unregisters an account with the security web API. Each call serializes a LoginInfo
 * to JSON and encrypts it to Base64 with Class1.Sec1 before sending it.
 */
using Syvolio.HomeDJ.Client.Shared;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.Model.Security;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.Privelix.Client.Interfaces;

namespace Syvolio.HomeDJ.Extensions.Security
{
    public static class LoginInfoExt
    {
        public static string Unregister(this LoginInfo loginInfo, string why)
        {
            loginInfo.UserName = StreamerSettings.UserName;
            // The stored password is encrypted with Sec2 first, and the whole JSON is then
            // encrypted again with Sec1.
            loginInfo.Password = new Crypto(Class1.Sec2).EncryptToBase64(StreamerSettings.Password);
            string resp = JsonSerializer.Serialize(loginInfo);
            string enc = new Crypto(Class1.Sec1).EncryptToBase64(resp);
            using (WebApiClient<ISecurityController> api = new())
            {
                return api.Api.UnRegister(enc, why);
            }
        }
        public static void Register(this LoginInfo info, string email)
        {
            string resp = JsonSerializer.Serialize(info);
            string enc = new Crypto(Class1.Sec1).EncryptToBase64(resp);
            using (WebApiClient<ISecurityController> api = new())
            {
                string r = api.Api.Register(email, enc);
                // A non-empty reply is treated as an error message and thrown; a null or empty
                // reply means success.
                if (!string.IsNullOrEmpty(r))
                    throw new Exception(r);
            }
        }
    }
}
