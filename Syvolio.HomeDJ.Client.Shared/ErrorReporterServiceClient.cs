/*
 * Sends an error report without blocking the caller: the message and exception go into an
 * ErrorData, a thread-pool work item turns that into an ErrorInfo, and the work item then calls
 * its Log extension. The ErrorInfo carries a device label, stack trace, exception type and
 * version. Every failure, both while queuing and inside the work item, is swallowed, so reporting
 * never throws back to the caller.
 */
using System;
using System.Threading;
using Syvolio.HomeDJ.Client.Shared.Extensions.Log;
using Syvolio.HomeDJ.Client.UnEncrypted;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.ServiceModel;

namespace Syvolio.HomeDJ.Client.Shared
{
	public class ErrorReporterServiceClient
	{
        public static void LogErrorToServer(string message, Exception exception)
		{
			try
            {
	            var data = new ErrorData { Ex = exception , Message = message};

				ThreadPool.QueueUserWorkItem(
					state =>
					{
						//QueueUserWorkItems thrown away exceptions, so I handle it inside the method
						try
						{
							// The state is the ErrorData passed as the last argument of
							// QueueUserWorkItem; the null check only guards this cast.
							var d = state as ErrorData;
							if (d != null)
							{
                                string machine = null;
                                if (!string.IsNullOrEmpty(StreamerSettings.UserName))
                                {
                                    // With UserName "u1" the label starts "u1_" plus the machine
                                    // name; either way two spaces and the app domain name in
                                    // parentheses are then appended.
                                    machine = StreamerSettings.UserName + "_" + Crypto.MachineName;
                                }
                                else
                                {
                                    machine = Crypto.MachineName;
                                }
                                machine = machine + "  (" + AppDomain.CurrentDomain.FriendlyName + ")";
                                var data2 = new ErrorInfo();
                                data2.DeviceId = machine;
                                // Without an exception only the message, label and version are
                                // filled in.
                                if (d.Ex != null)
                                {
                                    data2.CallStack = d.Ex.StackTrace;
                                    data2.Type = d.Ex.GetName();
                                }
                                data2.Message = d.Message;
                                data2.PlayerVersion = Configuration.Class1.Version;

                                data2.Log();
                            }
						}
						catch
						{}
					},
					data);
			}
            catch
			{
			}
		}
	}
}
