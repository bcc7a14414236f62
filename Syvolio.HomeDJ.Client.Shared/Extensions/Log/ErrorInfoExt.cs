/*
 * Sends an ErrorInfo to the central server's log controller through a web API client that has a
 * 15-second timeout. If the report itself fails, it is logged as a warning and not thrown.
 */
namespace Syvolio.HomeDJ.Client.Shared.Extensions.Log
{
    using Enterprise.Diagnostics;
    using Syvolio.HomeDJ.ServiceModel;
    using Syvolio.Privelix.Client.Interfaces;
    using System;

    public static class ErrorInfoExt
    {
        /// <summary>Reports the error to the central server.</summary>
        public static void Log(this ErrorInfo error)
        {
            try
            {
                using (var webApi = new WebApiClient<ILogController>(TimeSpan.FromSeconds(15)))
                {
                    webApi.Api.ReportServerError(error);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the report ends here, timeouts included, so the caller only
                // ever sees a failed report as this warning.
                Logging.LogWarn($"Error report failed: {ex.Message}");
            }
        }
    }
}
