/*
 * Declares reporting calls for a library scan: free-form log lines with call stacks, heartbeats,
 * and lifecycle events. These are started with a thread count, ended with a reason, failed with an
 * error, saved with a database size, and a folder count. Every call returns an int.
 */
using Syvolio.HomeDJ.ServiceModel.Log;

namespace Syvolio.Privelix.Client.Interfaces
{
    public interface ILibscanController
    {
        int Log(string user, string message, string callStack);

        int Heartbeat(LibscanHeartbeatModel model);

        int Started(string userName, int threads);
        int Ended(string userName, string reason);
        int Failed(string userName, string errorMsg, string errorCallStack);
        int Saved(string userName, int dbSize);
        int Folders(string userName, int folders);
    }
}
