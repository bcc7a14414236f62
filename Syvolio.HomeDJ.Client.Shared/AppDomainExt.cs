/*
 * Exits the process with the given code, first reporting any nonzero code or nonempty message and
 * waiting so the report can be sent.
 */
namespace Syvolio.HomeDJ.Client.Shared;

public static class AppDomainExt
{
	public static void Exit(this AppDomain domain, int code, string msg)
	{
        try
        {
			if (((code != 0) || (!string.IsNullOrEmpty(msg))))
			{
				HomeServerServicesClient.LogPortOpeningProcess(1, "error", "exit", code, msg);
				System.Threading.Thread.Sleep(15000); // give 15 sec. to send the report
			}
		}
        catch { }
		Environment.Exit(code);
	}
}
