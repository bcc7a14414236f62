/*
 * Client for the MusicIP "server" service, default port 11967, that reads library counts and
 * status by matching the HTML status page with regular expressions. Commands that start long work
 * (add, refresh, reload, validate) pass their reply to WaitForCompletion. That method polls the
 * page every ten seconds until no status is shown, calls the callback each time and blocks the
 * caller. RecordAnalyserExcludedSongCount stores a count in aec.txt, which is subtracted from
 * songs to validate on non-analyzer reads. Dispose sends shutdown.
 */
using System;
using System.Threading;
using System.Text.RegularExpressions;
using Enterprise.Diagnostics;
using System.IO;
using Syvolio.HomeDJ.MIP;

namespace Syvolio.HomeDJ.Client.UnEncrypted.MIP
{
	public class ServerServices : MusicIpServiceBase, IDisposable
	{
		private static string analyserExcludedCountFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "aec.txt");
		/// <summary>
		/// Write failures are ignored; the value is later read back as an integer.
		/// </summary>
		public static void RecordAnalyserExcludedSongCount(int count)
		{
			try
			{
				File.WriteAllText(analyserExcludedCountFilePath, count.ToString());
			}
			catch { }
		}

		protected ServerServices(string mmmPath)
			: base("server", mmmPath)
		{
			
		}

		protected override int DefaultPort
		{
			get { return 11967; }
		}

		/// <summary>
		/// An empty input fetches the root page, and errors from that call propagate; Analyzer and
		/// PrimaryServer rely on this to detect a server that is not running. Fields whose row is
		/// missing keep their defaults, and commas are dropped, so "12,345" becomes 12345.
		/// </summary>
		public ServerState RefreshServerState(string input, bool isAnalyzer)
		{
			ServerState ss = new ServerState();
			if (String.IsNullOrEmpty(input))
			{
				input = this.Invoke("", null);
			}

			// Track Count
			Regex regex = new Regex("(<tr><td>Total songs</td><td align=\"right\" id=\"_total\">)(.*?)(</td></tr>)", RegexOptions.Singleline);
			if (regex.Matches(input).Count > 0)
			{
				ss.TrackCount = Convert.ToInt32(regex.Matches(input)[0].Groups[2].ToString().Replace(",",""));
			}
			regex = null;

			// Mixable Songs
			regex = new Regex("(<tr><td>Mixable songs</td><td align=\"right\" id=\"_mixable\">)(.*?)(</td></tr>)", RegexOptions.Singleline);
			if (regex.Matches(input).Count > 0)
			{
				ss.MixableSongs = Convert.ToInt32(regex.Matches(input)[0].Groups[2].ToString().Replace(",", ""));
			}
			regex = null;

			// To Validate
			regex = new Regex("(<tr><td>Songs to validate</td><td align=\"right\" id=\"_todo\">)(.*?)(</td></tr>)", RegexOptions.Singleline);
			if (regex.Matches(input).Count > 0)
			{
				ss.SongsToValidate = Convert.ToInt32(regex.Matches(input)[0].Groups[2].ToString().Replace(",", ""));

				// see if the analyzer is excluding configured directories
				// if so, subtract the count that has been captured by the analyzer.
				// This is a workaround since the MIP lacks the functionality 
				// to be able to ignore specific directories during analyzer process.
				try
				{
					// For example, 500 to validate minus 120 excluded gives 380, and a result
					// below zero is clamped to 0. Reads made for the analyzer skip this.
					if (!isAnalyzer && File.Exists(analyserExcludedCountFilePath))
					{
						string count = File.ReadAllText(analyserExcludedCountFilePath);
						int countOfExcludedSongs = 0;
						if (Int32.TryParse(count, out countOfExcludedSongs))
						{
							ss.SongsToValidate = ss.SongsToValidate - countOfExcludedSongs;
							if (ss.SongsToValidate < 0)
								ss.SongsToValidate = 0;
						}
					}
				}
				catch { }
			}
			regex = null;

			//Status
			regex = new Regex("(<I>)(.*?)(</i> <font size=-1>)", RegexOptions.Singleline);
			if (regex.Matches(input).Count > 0)
			{
				ss.Status = regex.Matches(input)[0].Groups[2].ToString().Replace(",", "");
			}

			return ss;
		}


		#region ServiceMethods

		public void AddFolder(string folder, Action<ServerState> callback)
		{
			AddFolder(true, folder, callback);
		}

		/// <summary>
		/// The two-argument overload passes true, so any validation the server starts during the
		/// wait is stopped.
		/// </summary>
		public void AddFolder(bool cancelValidate, string folder, Action<ServerState> callback)
		{	
			string xmlState = this.Invoke("add", new { folder });
			WaitForCompletion(xmlState, callback, cancelValidate);
		}

		public void Refresh(Action<ServerState> callback)
		{
			string xmlState = this.Invoke("refresh", null);
			WaitForCompletion(xmlState, callback, false);
		}

		public void Flush()
		{
			try
			{
				this.Invoke("flush", null);
			}
			catch { }
		}

		public virtual void Reload(Action<ServerState> callback)
		{
			string xmlState = this.Invoke("reload", null);
			WaitForCompletion(xmlState, callback, false);
		}

		/// <summary>
		/// Processor use is set to 0 and given two seconds to settle before validation starts.
		/// </summary>
		public void Validate(Action<ServerState> callback)
		{
			// Clear On idle
			this.Invoke("updateProcessorUse", new { processorUse = "0" });

			// settling time
			Thread.Sleep(2000);

			// Start validation
			string xmlState = this.Invoke("validate", new { action = "Start Validation" });
			WaitForCompletion(xmlState, callback, false);
		}

		public void StopValidation()
		{
			this.Invoke("validate", new { action = "Stop Validation" });
		}

		public void Close()
		{
			this.Invoke("shutdown", null);
		}
		#endregion


		public ServerState State { get; private set; }
		/// <summary>
		/// The first state is parsed from the command's reply, and RefreshServerState fetches the
		/// page only if that reply is empty. While cancelOnValidate is set, StopValidation is sent
		/// on every poll that shows a status beginning with "Validating".
		/// </summary>
		private void WaitForCompletion(string status, Action<ServerState> callback, bool cancelOnValidate)
		{
			State = RefreshServerState(status, false);
			if (callback != null)
				callback(State);

			while (State.Status != null)
			{
				// Automatically cancel a validation
				if (cancelOnValidate && State.Status.StartsWith("Validating"))
				{
					StopValidation();
				}

				Thread.Sleep(10000);
				State = RefreshServerState(null, false);
				if (callback != null)
					callback(State);
			}
		}

		public bool IsValidating
		{
			get
			{
				ServerState state = RefreshServerState(null, false);
				if (state.Status != null && state.Status.StartsWith("Validating"))
				{
					return true;
				}
				return false;
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			try
			{
				this.Close();
			} catch { }
		}

		#endregion
	}
}
