/*
 * Plain model pairing a Type string with a Message string.
 */
namespace Syvolio.HomeDJ.ServiceModel.Mobile
{
    public class ScanStatus
    {
        public string Type { get; set; }

        public string Message { get; set; }
    }
}
