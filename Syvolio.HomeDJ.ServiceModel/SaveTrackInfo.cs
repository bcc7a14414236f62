/*
 * Pairs login information with an array of tracks to save.
 */
using Syvolio.HomeDJ.Model.Security;

namespace Syvolio.HomeDJ.ServiceModel
{
    public class SaveTrackInfo
    {
        public LoginInfo LoginInfo { get; set; }
        public Track[] Tracks { get; set; }
    }
}
