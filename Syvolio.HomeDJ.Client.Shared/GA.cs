using Enterprise.Diagnostics;
using Syvolio.HomeDJ.Configuration;

namespace Syvolio.HomeDJ.Client.Shared
{
    /// <summary>
    /// Usage analytics. The analytics service is not reachable from this build: when analytics are
    /// enabled in the settings, the events are written to the log.
    /// </summary>
    public static class GA
    {
        public static void SendEvent(string category, string action, int value = 0)
        {
            Send(category, action, value.ToString());
        }

        public static void SendTiming(string category, string variable, int milliseconds)
        {
            Send(category, variable, milliseconds + " ms");
        }

        public static void RecordRelayUpload(string uploadType, int status)
        {
            Send("RelayUpload", uploadType, status.ToString());
        }

        public static void RecordStream(bool failed, bool cancelled, long startupMilliseconds)
        {
            Send("Stream", failed ? "Failed" : cancelled ? "Cancelled" : "Completed", startupMilliseconds + " ms");
        }

        static void Send(string category, string action, string value)
        {
            try
            {
                if (StreamerSettings.EnableAnalytics)
                    Logging.LogInfo("GA", category, action + ": " + value);
            }
            catch
            {
            }
        }
    }
}
