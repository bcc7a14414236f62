using System;
using System.IO;
using Enterprise;
using Enterprise.Diagnostics;
using System.Diagnostics;
using System.Threading;
using System.Linq;
using Syvolio.HomeDJ.MIP;

namespace Syvolio.HomeDJ.Client.UnEncrypted.MIP
{
	public class Analyzer : ServerServices
	{
		private static string ClassName = "Analyzer";
		private static Process musicIpServer = null;
		private string _cachePath;

		static Analyzer()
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
			} catch
			{
			}
		}

		public static void Reset()
		{
			musicIpServer = null;
		}

		public Analyzer(bool start, int threads) : base(@"Analyzer\mmm.ini")
		{
			try
			{
				if (start)
				{
					_cachePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Analyzer\default.m3lib");
					string cachePath = ReadIniValue("services", "cache");
					if(cachePath != _cachePath)
						WriteIniValue("services", "cache", _cachePath);
					// always delete the cache file
					FileUtils.Delete(_cachePath);

					// See if the MMM analyser is already running
					// so that we don't show a console window.
					bool isRunning = false;
					try
					{
						this.RefreshServerState(null, true);
						Logging.LogInfo(ClassName, "Analyzer", "Analyzer is running");
						isRunning = true;
					}
					catch
					{
						Logging.LogInfo(ClassName, "Analyzer", "Analyzer is not running");
						isRunning = false;
					}
					// Only try to start it if it is not already running
					if (!isRunning)
					{
						musicIpServer = new Process();
						musicIpServer.StartInfo.Arguments = string.Format(" -threads {0} start", threads);
						musicIpServer.StartInfo.CreateNoWindow = true;
						musicIpServer.StartInfo.ErrorDialog = false;
						musicIpServer.StartInfo.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Analyzer\MusicMagicServer.exe");
						musicIpServer.StartInfo.WorkingDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Analyzer");
						musicIpServer.StartInfo.UseShellExecute = false;
						musicIpServer.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
						Logging.LogInfo(ClassName, "Analyzer", "Starting Analyzer server");
						musicIpServer.Start();
						musicIpServer.PriorityClass = ProcessPriorityClass.Idle;
						// Allow time to start up
						Thread.Sleep(1000);
					}

					// ping for response.
					int counter = 0;
					while (true)
					{
						try
						{
							ServerState state = this.RefreshServerState(null, true);
							Logging.LogInfo(ClassName, "Analyzer", string.Format("Default: T:{0}, M:{1}, V:{2}, S:{3}",
								state.TrackCount, state.MixableSongs, state.SongsToValidate, state.Status));
							break; // from while
						}
						catch (Exception ex)
						{

							// Try to wait for server to store the cache.
							Thread.Sleep(5000);

							counter++;
							if (counter > 40)
								// we'll wait for 3 minutes for the MIP analyzer
								// to start.  If we timeout after that, then
								// bail out.
								throw new TimeoutException("Timeout expired while starting Analyzer: " + ex.Message);
						}
					} // while
				} // if(start)	
			}
			catch (Exception ex)
			{
				Logging.LogError(string.Format("Failed to initialize Analyzer Server. {0}", ex.Message), ex);
				throw;
			}
		}
		public override void Reload(Action<ServerState> callback)
		{
			FileUtils.Delete(_cachePath);
			base.Reload(callback);
		}

		public string[] GetFiles()
		{
			string result = InvokeApi("songs", null);
			return result.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
