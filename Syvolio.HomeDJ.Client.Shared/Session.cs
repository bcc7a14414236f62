/*
 * Holds the single Session instance. Its token is read from StreamerSettings on every access,
 * while the version check asks the central server on the first read of VersionStatus and the reply
 * is then cached.
 */
using System;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.Privelix.Client.Interfaces;

namespace Syvolio.HomeDJ.Client.Shared
{
    /// <summary>The home server's session with the central server: the token kept at sign-in and the version status.</summary>
    public class Session
    {
        CheckVersionStatus _versionStatus;

        public static Session Current { get; } = new Session();

        public static string CurrentToken => Current.SecurityToken.ToString();

        public Guid SecurityToken => StreamerSettings.Token;

        public CheckVersionStatus VersionStatus
        {
            get
            {
                // A null reply leaves the cache empty, so the next read asks the server again.
                if (_versionStatus == null)
                {
                    using (var api = new WebApiClient<IUtilsController>())
                        _versionStatus = api.Api.CheckVersion(StreamerSettings.ServerID, Class1.Version);
                }
                return _versionStatus;
            }
        }
    }
}
