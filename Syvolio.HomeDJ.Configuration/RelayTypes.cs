/*
 * Enumerates relay transports; StreamerSettings persists them as integers, so the numbering must
 * stay fixed.
 */
namespace Syvolio.HomeDJ.Configuration
{
    public enum RelayTypes
    {
        WebSocket80 = 0,
        WebSocket = 1,
        Tcp = 2
    }
}
