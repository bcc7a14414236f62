/*
 * Starts and stops helper executables that sit next to the app in its base directory. The preview
 * and replay-gain jobs start only when no scan is running and a token is set. They are matched to
 * running processes by full path, so copies in other folders are left alone. StartDbSave uses the
 * requested type and the wait flag to decide whether to skip, wait for, or run the DbSave helper.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Syvolio.HomeDJ.Client.UnEncrypted;

namespace Syvolio.HomeDJ.Client.Shared
{
	public static class ProcessStarter
	{
		public static void StartPostScanJobs()
		{
			// Both jobs share this gate; each then starts only if its own setting is on.
			if (ScanFile.IsRunning || Configuration.StreamerSettings.Token == Guid.Empty)
				return;
			if (Configuration.StreamerSettings.GeneratePreviews)
				StartBackgroundJob("Syvolio.HomeDJ.Preview");
			if (Configuration.StreamerSettings.EnableReplayGainScan)
				StartBackgroundJob("Syvolio.HomeDJ.ReplayGain");
		}

		public static void StartPreviewJob()
		{
			if (!ScanFile.IsRunning && Configuration.StreamerSettings.GeneratePreviews && Configuration.StreamerSettings.Token != Guid.Empty)
				StartBackgroundJob("Syvolio.HomeDJ.Preview");
		}

		public static void StopPostScanJobs()
		{
			foreach (var name in new[] { "Syvolio.HomeDJ.Preview", "Syvolio.HomeDJ.ReplayGain" })
			{
				var target = Path.Combine(AppContext.BaseDirectory, name);
				foreach (var process in Process.GetProcessesByName(name))
				{
					using (process)
					{
						try
						{
							// Only a process whose main module path equals the one in this folder
							// is killed, together with its child processes. Access-denied and
							// already-exited processes are skipped.
							if (string.Equals(process.MainModule!.FileName, target, StringComparison.OrdinalIgnoreCase))
								process.Kill(true);
						}
						catch (Win32Exception) { }
						catch (InvalidOperationException) { }
					}
				}
			}
		}

		static void StartBackgroundJob(string name)
		{
			var target = Path.Combine(AppContext.BaseDirectory, name);

			foreach (var existing in Process.GetProcessesByName(name))
			{
				using (existing)
				{
					try
					{
						if (string.Equals(existing.MainModule!.FileName, target, StringComparison.OrdinalIgnoreCase))
							return; // already running in this folder
					}
					catch (Win32Exception) { /* access denied — treat as not ours */ }
					catch (InvalidOperationException) { /* exited between checks */ }
				}
			}

			// The using disposes only the Process handle; the started job keeps running.
			using var _ = Process.Start(new ProcessStartInfo(target)
			{
				WorkingDirectory = AppContext.BaseDirectory,
				UseShellExecute = false,
				CreateNoWindow = true,
				WindowStyle = ProcessWindowStyle.Hidden
			});
		}

		/// <summary>
		/// Returns false without starting anything if a DbSave already runs and either the type is
		/// not DbFull or wait is false. For DbFull with wait, it polls every 10 seconds until no
		/// DbSave runs. With wait, it then polls isBatchRunning every 15 seconds. Neither loop has
		/// a timeout, and both block the calling thread.
		/// </summary>
		public static bool StartDbSave(string who, TcpFileUploadTypes dbType, bool wait, bool force, bool analysisOnly = false)
		{
			var processName = "Syvolio.HomeDJ.DbSave";
			
			var processes = Process.GetProcessesByName(processName);

			if (dbType != TcpFileUploadTypes.DbFull && processes.Length > 0)
			{
				LibscanLogger.LogInfo($"DbType? {dbType}, Processes: {processes.Length}. Not saving.");
				return false;
			}

			if (wait == false && processes.Length > 0)
			{
				LibscanLogger.LogInfo($"Wait? {wait}, Processes: {processes.Length}. Not saving.");
				return false;
			}

			while (processes.Length > 0)
			{
				System.Threading.Thread.Sleep(10000);
				LibscanLogger.LogInfo($"dbSave is waiting for queue. {processes.Length}");
				processes = Process.GetProcessesByName(processName);
			}

			if (wait)
			{
				while (true)
				{
					var batchRunning = HSrvClient.isBatchRunning();
					LibscanLogger.LogInfo($"Is batch running? {batchRunning}");
					if (!batchRunning)
						break;
					System.Threading.Thread.Sleep(15000);
				}
			}

			using var p = new Process();
			p.StartInfo.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Syvolio.HomeDJ.DbSave");

			switch (dbType)
			{
				case TcpFileUploadTypes.DbFull:
					p.StartInfo.Arguments = force ? "forcefull" : "full";
					break;
				case TcpFileUploadTypes.DbAnalysis:
					// Force takes precedence over analysisOnly; for example, DbAnalysis with force
					// false and analysisOnly true passes "analysisonly".
					p.StartInfo.Arguments = force ? "analysisfull" : (analysisOnly ? "analysisonly" : "analysis");
					break;
			}

			p.StartInfo.CreateNoWindow = true;
			p.StartInfo.UseShellExecute = false;
			p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

			LibscanLogger.LogInfo($"{who} - Executing dbSave with parameter: {p.StartInfo.Arguments}");
			// The helper is started but not awaited, so true only means it was launched.
			p.Start();
			return true;
		}
	}
}
