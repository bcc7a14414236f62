/*
 * Plain request model with a Guid token, a user name and a device id.
 */
using System;

namespace Syvolio.HomeDJ.ServiceModel.Mobile
{
    public class RemoveComputerSongsRequest
    {
        public Guid Token { get; set; }

        public string UserName { get; set; }

        public string DeviceId { get; set; }
    }
}
