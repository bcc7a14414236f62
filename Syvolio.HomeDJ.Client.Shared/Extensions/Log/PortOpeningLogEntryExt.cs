/*
 * Sends a port-opening log entry to the server on a new thread, so the caller returns without
 * waiting for the web request, which uses a 15-second client timeout. The entry travels as the
 * thread's start argument and is cast back inside. Starting the thread and running it are each
 * wrapped in their own catch, because an exception on the worker would not reach the outer one;
 * both paths log only warnings.
 */
namespace Syvolio.HomeDJ.Client.Shared.Extensions.Log
{
    using Enterprise.Diagnostics;
    using Syvolio.HomeDJ.Configuration;
    using Syvolio.HomeDJ.MIP;
    using Syvolio.HomeDJ.ServiceModel;
    using Syvolio.Privelix.Client.Interfaces;
    using System;
    using System.ServiceModel;
    using System.Threading;

    /// <summary>
    /// PortOpening Log Entry Extension Methods.
    /// </summary>
    public static class PortOpeningLogEntryExt
    {
        /// <summary>
        /// Writes the specified entry.
        /// </summary>
        /// <param name="entry">The entry.</param>
        public static void Write(this PortOpeningLogEntry entry)
        {
            try
            {
                Thread logThread = new Thread(param =>
                {
                    try
                    {
                        var entryParam = param as PortOpeningLogEntry;

                        // A null entry makes the cast yield null, so nothing is sent.
                        if (entryParam is not null)
                        {
                            using (var webApi = new WebApiClient<ILogController>(TimeSpan.FromSeconds(15)))
                            {
                                webApi.Api.LogOpenPort(entryParam);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logging.LogWarn($"Logging failed with error: {ex.Message}");
                    }
                });
                logThread.Start(entry);
            }
            catch (Exception ex)
            {
                Logging.LogWarn($"Start logging failed with error: {ex.Message}");
            }
        }
    }
}
