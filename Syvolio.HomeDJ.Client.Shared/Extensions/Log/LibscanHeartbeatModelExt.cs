/*
 * Fills a heartbeat model with the configured user name, the library and analyzer server states, a
 * status string and current CPU and memory readings, then sends it synchronously through a web API
 * client. Any exception, including one from the send, is caught and logged as an error rather than
 * thrown to the caller.
 */
namespace Syvolio.HomeDJ.Client.Shared.Extensions.Log
{
    using Enterprise;
    using Enterprise.Diagnostics;
    using Syvolio.HomeDJ.Configuration;
    using Syvolio.HomeDJ.MIP;
    using Syvolio.HomeDJ.ServiceModel.Log;
    using Syvolio.Privelix.Client.Interfaces;
    using System;
    using System.ServiceModel;

    /// <summary>
    /// Libscan Heartbeat Extension Method.
    /// </summary>
    public static class LibscanHeartbeatModelExt
    {
        /// <summary>
        /// Logs the heartbeat.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="lib">The lib.</param>
        /// <param name="analyzer">The analyzer.</param>
        /// <param name="stat">The stat.</param>
        public static void LogHearbeat(this LibscanHeartbeatModel model, ServerState lib, ServerState analyzer, string stat)
        {
            try
            {
                string cpu = string.Empty;
                string memory = string.Empty;
                // Both strings must be assigned before being passed by ref; the helper fills them
                // in place.
                Utilities.GetCpuAndMemoryUsage(ref cpu, ref memory);
                model.UserName = Configuration.StreamerSettings.UserName;
                model.Library = lib;
                model.Analyzer = analyzer;
                model.Stat = stat;
                model.CPU = cpu;
                model.Memory = memory;

                // The using block disposes the client after the single call, even if Heartbeat
                // throws.
                using (var webApi = new WebApiClient<ILibscanController>())
                {
                    webApi.Api.Heartbeat(model);
                }
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message, ex);
            }
        }
    }
}
