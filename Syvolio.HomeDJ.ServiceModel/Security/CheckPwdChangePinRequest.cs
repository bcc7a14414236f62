/*
 * Public-field request with a user name, e-mail and PIN to check.
 */
namespace Syvolio.HomeDJ.ServiceModel.Security
{
    public class CheckPwdChangePinRequest
    {
        public string UserName;
        public string EMail;
        public string Pin;
    }
}
