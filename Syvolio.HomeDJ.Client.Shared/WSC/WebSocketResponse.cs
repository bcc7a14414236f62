/*
 * Plain command-and-data pair.
 */
namespace Syvolio.HomeDJ.Client.Shared.WSC
{
    public class WebSocketResponse
    {
        public string Command { get; set; }
        public string Data { get; set; }
    }
}
