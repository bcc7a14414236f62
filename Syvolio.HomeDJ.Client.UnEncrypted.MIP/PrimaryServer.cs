using Enterprise.Diagnostics;
using System.Diagnostics;
using System.Threading;
using System;
using System.IO;
using Syvolio.HomeDJ.MIP;

namespace Syvolio.HomeDJ.Client.UnEncrypted.MIP
{
	// MusicIpServer is the persistent MIP
	// That maintains the users library and is the primary slave to the 
	// API.

	public class PrimaryServer : ServerServices
	{
		private static string ClassName = "PrimaryServer";
		private static Process musicIpServer = null;

		static PrimaryServer()
		{
			AppDomain.CurrentDomain.ProcessExit += new EventHandler(CurrentDomain_ProcessExit);
		}

		static void CurrentDomain_ProcessExit(object sender, EventArgs e)
		{
			try
			{
				if (musicIpServer != null)
				{
					musicIpServer.Kill();
				}
			} catch {}
		}

		public PrimaryServer()
			:this(false, false)
		{
			
        }
		
		public PrimaryServer(bool start)
			:this(start, false)
		{
		}


		public static void Reset()
		{
			try
			{
				if (musicIpServer != null)
				{
					musicIpServer.Kill();
				}
			} catch {}
			musicIpServer = null;
		}

		public PrimaryServer(bool start, bool noStop)
			:base("mmm.ini")
		{
			try
			{
				// See if the MMM is already running
				// so that we don't show a console window.
				bool isPrimaryRunning = false;
				try
				{
					this.RefreshServerState(null, false);
					isPrimaryRunning = true;
					
				}
				catch
				{
					ServerState pss = new ServerState();
					// probably means the Mip is not running 
					//or using another port
					pss.Status = "Not Started";
				}

				if (start && !isPrimaryRunning)
				{
					//   Make sure our mmm cache is configured to point to our file
					// so that we aren't using the default one.
					string primaryCache = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"default.m3lib");
					string cachePath = ReadIniValue("services", "cache");
					if(cachePath != primaryCache)
						WriteIniValue("services", "cache", primaryCache);

					if (musicIpServer == null)
					{	
						musicIpServer = new Process();
						musicIpServer.StartInfo.Arguments = string.Format(" -threads {0} start", 1);
						musicIpServer.StartInfo.CreateNoWindow = true;
						musicIpServer.StartInfo.ErrorDialog = false;
						musicIpServer.StartInfo.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"MusicMagicServer.exe");
						musicIpServer.StartInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
						musicIpServer.StartInfo.UseShellExecute = false;
						musicIpServer.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
						Logging.LogInfo(ClassName, "PrimaryServer", "Starting Main server");
						musicIpServer.Start();
						if(noStop)
							musicIpServer = null;

						// Allow time to start up
						Thread.Sleep(5000);
						// ping for response.
						int counter = 0;
						while (true)
						{
							try
							{
								ServerState state = this.RefreshServerState(null, false);
								Logging.LogInfo(ClassName, "PrimaryServer", string.Format("Default: T:{0}, M:{1}, V:{2}, S:{3}",
									state.TrackCount, state.MixableSongs, state.SongsToValidate, state.Status));
								break; // from while
							}
							catch(Exception ex)
							{
								
								Thread.Sleep(5000);

								counter++;
								if(counter > 60)
									// we'll wait for 5 minutes for the MIP primary
									// to start.  If we timeout after that, then
									// bail out.
									throw new TimeoutException("Timeout expired while starting MyLibraryServer: " + ex.Message);
							}
						} // while
					}
				} // if(start)
			}
			catch (Exception ex)
			{
				Logging.LogError(string.Format("Failed to initialize Primary Mix Server. {0}", ex.Message), ex);
			}
		}
	}
}
