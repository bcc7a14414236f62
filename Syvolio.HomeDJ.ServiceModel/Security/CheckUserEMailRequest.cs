/*
 * Request naming a user and e-mail address, plus ForcePin and SendEmail flags; it holds data only,
 * with no logic.
 */
namespace Syvolio.HomeDJ.ServiceModel.Security
{
    public class CheckUserEMailRequest
    {
        public string UserName
        {
            get;
            set;
        }

        public string EMail
        {
            get;
            set;
        }

        public bool ForcePin
        {
            get;
            set;
        }

        public bool SendEmail
        {
            get;
            set;
        }

    }
}
