/*
 * Public-field request: user name, e-mail, PIN and the new password.
 */
namespace Syvolio.HomeDJ.ServiceModel.Security
{
    public class ChangePasswordRequest
    {
        public string UserName;
        public string EMail;
        public string Pin;
        public string NewPassword;
    }
}
