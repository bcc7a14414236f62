/*
 * Sends scanner log lines and lifecycle events (start, end, failure, upload size, folder count,
 * heartbeat) to the server's ILibscanController Web API, tagging each with the user name from
 * StreamerSettings. LogDebug, LogInfo and Log also write to the local Logging sink and drop every
 * failure silently. RecordStart, RecordEnd, RecordFailed, RecordUpload and RecordFolderCount write
 * locally only when the remote call fails. Each remote call here opens and disposes its own
 * WebApiClient, so no connection is shared. The only shared state is the cached user name and the
 * enable flag read at type initialization.
 */
using System;
using Syvolio.HomeDJ.Configuration;
using Enterprise.Diagnostics;
using Syvolio.Privelix.Client.Interfaces;
using Syvolio.HomeDJ.MIP;
using Syvolio.HomeDJ.ServiceModel.Log;
using Syvolio.HomeDJ.Client.Shared.Extensions.Log;

namespace Syvolio.HomeDJ.Client.Shared
{
    public static class LibscanLogger
    {
        /// <summary>
        /// Filled on first use by the three Log methods and read again from StreamerSettings while
        /// it stays null; the Record methods read StreamerSettings.UserName directly on every call.
        /// </summary>
        private static string _userName;

        private static bool _logEnabled;
        /// <summary>
        /// Reads the debug switch once per process; if StreamerSettings throws, the flag keeps its
        /// default false, so LogDebug stays silent until restart even if the setting changes later.
        /// </summary>
        static LibscanLogger()
        {
            try
            {
                _logEnabled = StreamerSettings.LibscanLogEnabled;
            }
            catch
            {
            }
        }

        public static void LogDebug(String message)
        {
            try
            {
                // Only LogDebug checks the switch; LogInfo and Log always send.
                if (_logEnabled)
                {
                    if (_userName == null)
                    {
                        _userName = StreamerSettings.UserName;
                    }
                    Logging.LogInfo("LibscanLogger", "LogDebug", message);
                    // A new client is created and disposed for each message, so every log line is
                    // a separate remote request, and any failure in it is dropped by the empty
                    // catch.
                    using (var api = new WebApiClient<ILibscanController>())
                    {
                        api.Api.Log(_userName, message, String.Empty);
                    }
                }
            }
            catch { }
        }
        public static void LogInfo(String message)
        {
            try
            {
                if (_userName == null)
                {
                    _userName = StreamerSettings.UserName;
                }
                Logging.LogInfo("LibscanLogger", "LogInfo", message);
                using (var api = new WebApiClient<ILibscanController>())
                {
                    api.Api.Log(_userName, message, String.Empty);
                }
            }
            catch { }
        }
        public static void Log(String message, Exception ex)
        {
            try
            {
                if (_userName == null)
                {
                    _userName = StreamerSettings.UserName;
                }
                Logging.LogError(message, ex);
                using (var api = new WebApiClient<ILibscanController>())
                {
                    // The server receives the stack trace as the third argument, where LogDebug
                    // and LogInfo send an empty string.
                    api.Api.Log(_userName, message, ex.StackTrace);
                }
            }
            catch { }
        }

        /// <summary>
        /// There is no try block here, so any exception from the heartbeat model reaches the
        /// caller, unlike the other methods in this class.
        /// </summary>
        public static void RecordHeartbeat(ServerState lib, ServerState analyzer, string stat)
        {
            new LibscanHeartbeatModel().LogHearbeat(lib, analyzer, stat);
        }

        public static void RecordStart(int threads)
        {
            try
            {
                using (var api = new WebApiClient<ILibscanController>())
                {
                    api.Api.Started(StreamerSettings.UserName, threads);
                }
            }
            catch (Exception ex)
            {
                Logging.LogError(string.Format("Failed to log: {0}", ex.Message));
            }
        }
        public static void RecordEnd(string reason)
        {
            try
            {
                using (var api = new WebApiClient<ILibscanController>())
                {
                    api.Api.Ended(StreamerSettings.UserName, reason);
                }
            }
            catch (Exception ex)
            {
                Logging.LogError(string.Format("Failed to log: {0}", ex.Message));
            }

        }

        public static void RecordFailed(Exception ex)
        {
            try
            {
                // A null exception sends nothing but still incurs the two-second pause in finally.
                if (ex != null)
                {
                    using (var api = new WebApiClient<ILibscanController>())
                    {
                        api.Api.Failed(StreamerSettings.UserName, ex.Message, ex.StackTrace);
                    }
                }
            }
            catch (Exception ex2)
            {
                Logging.LogError(string.Format("Failed to log: {0}", ex2.Message));
            }
            finally
            {
                // Runs whether the call succeeded, failed or was skipped, so each call to
                // RecordFailed, RecordUpload and RecordFolderCount blocks the calling thread for
                // at least two seconds; RecordStart and RecordEnd do not pause.
                System.Threading.Thread.Sleep(2000);
            }
        }
        public static void RecordUpload(int dbSize)
        {
            try
            {
                using (var api = new WebApiClient<ILibscanController>())
                {
                    api.Api.Saved(StreamerSettings.UserName, dbSize);
                }
            }
            catch (Exception ex)
            {
                Logging.LogError(string.Format("Failed to log: {0}", ex.Message));
            }
            finally
            {
                System.Threading.Thread.Sleep(2000);
            }
        }

        public static void RecordFolderCount(int folders)
        {
            try
            {
                using (var api = new WebApiClient<ILibscanController>())
                {
                    api.Api.Folders(StreamerSettings.UserName, folders);
                }
            }
            catch (Exception ex)
            {
                Logging.LogError(string.Format("Failed to log: {0}", ex.Message));
            }
            finally
            {
                System.Threading.Thread.Sleep(2000);
            }
        }
    }
}
