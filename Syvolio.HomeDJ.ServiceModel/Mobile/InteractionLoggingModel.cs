/*
 * Plain model holding a device id, a context name and two strings named Parms and Ops.
 */
namespace Syvolio.HomeDJ.ServiceModel.Mobile
{
    public class InteractionLoggingModel
    {
        public string DeviceId { get; set; }
        public string ContextName { get; set; }
        public string Parms { get; set; }
        public string Ops { get; set; }
    }
}
