/*
 * Serves a read-only, forward-reading stream over a track file that is downloaded into a local
 * partial file while it is being read. The constructor derives a set of sibling marker files from
 * one name. Unless a transfer is complete or already running, it starts the download on a
 * background RequestThread and blocks until the partial file appears. Reads and seeks then poll
 * the partial file once a second until enough bytes exist, using the marker files to tell
 * progress, completion and cancellation apart. No file handle is kept between reads, and Close
 * only logs timing.
 */
using System;
using System.Text;
using Enterprise;
using Enterprise.Text;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.ServiceModel.RelayContracts;
using Syvolio.HomeDJ.Client.UnEncrypted;
using Syvolio.HomeDJ.Client.UnEncrypted.Shared;
using Syvolio.HomeDJ.Client.UnEncrypted.Settings;
using Syvolio.Privelix.Client.Interfaces;
using System.IO;
using Enterprise.Diagnostics;
using Enterprise.Serialize.Services;
using Syvolio.HomeDJ.ClientShared;
using Syvolio.Privelix.ClientEntities;
using Syvolio.Privelix.ClientEntities.Commands;
using Syvolio.Privelix.ClientEntities.Responses;
using System.Threading;
using Enterprise.Threading;
using Syvolio.HomeDJ.ServiceModel.ClientPlatform;
using Syvolio.HomeDJ;
using Syvolio.HomeDJ.ServiceModel.List_Back;
using Syvolio.HomeDJ.Shared;
namespace Syvolio.Privelix.ServiceLib
{
	public class YSC : Stream
	{
		private static string LogCategory = "MemorySegment";
		private static String StreamFilePrefix = Environs.FileSystem.Path.Combine(Environs.FileSystem.UserState, "audiostream.txt");

		private long m_nSizeFinal;
		private string m_sPartialFile;
		private string m_sCompletedFile;
		private string m_sMemoryLock;
		private Syvolio.HomeDJ.ServiceModel.Utils.QualityParser m_oQuality;
		private TrackInMemDbItem m_oTrack;
		private TrackTransfer.CachedTrack m_oCachedTrack;
		private RequestThread<string> m_oOpenMemoryStreamThread;
		private DateTime dtRequest;
		private string m_sPartialFileFinal;
		private long m_ulPosition;
		private bool m_bClosed;
		private int m_iStartPos;
		private string m_sName;

		/// <summary>
		/// quality selects the parser, and startPosition (null treated as 0) goes into the file
		/// name. Different qualities or start positions of one track therefore use different
		/// partial files.
		/// </summary>
		public YSC(TrackInMemDbItem track, int quality, int? startPosition)
		{
			m_nSizeFinal = (-1);
			dtRequest = DateTime.UtcNow;
			m_oTrack = track;
			m_ulPosition = 0;
			try
			{
				TrackTransfer.Touch(m_oTrack.Uri);
				LaunchCommon.SetStatus("new StreamReponse " + track.Name);

				m_oQuality = new Syvolio.HomeDJ.ServiceModel.Utils.QualityParser(quality);
				// Built while m_sPartialFile is still null; its PartialFile is set below once the
				// name is known.
				m_oCachedTrack = new TrackTransfer.CachedTrack(track.ServerFilePath, m_sPartialFile, track.PlayServerFilePath, track.PlaytimeEncodingFilePath);

				Name = new StreamFileRequest().GetFileName(
					track.ServerFilePath,
					track.PlayServerFilePath,
					track.PlaytimeEncodingFilePath,
					m_oQuality,
					startPosition.HasValue == false ? 0 : startPosition.Value);

				// All marker paths derive from the partial file: a partial path P gives P.lock,
				// P.lock.complete, P.final, P.transfer and P.transfer.result.
				m_sPartialFile = StreamFilePrefix + Name;
				m_sMemoryLock = m_sPartialFile + ".lock";
				m_sCompletedFile = m_sMemoryLock + ".complete";
				m_oCachedTrack.PartialFile = m_sPartialFile;

				m_sPartialFileFinal = m_sPartialFile + ".final";
				string transferFile = m_sPartialFile + ".transfer";
				string resultFile = transferFile + ".result";

				long byteRate = m_oQuality.ByteRate;
				long seconds = track.LengthInSeconds;
				// Estimated final size, with 30 seconds added to the track length: a ByteRate of
				// 128 and 210 seconds give 128 * 240 * 1000 / 8 = 3,840,000.
				m_nSizeFinal = byteRate * (seconds + 30) * 1000 / 8;

				LaunchCommon.LogWrite(LogCategory, "MemorySegment", "Creating new MemorySegment for " + track.ServerFilePath);
				// A new download starts only when no complete copy exists and no transfer for this
				// Uri is running; otherwise the existing partial file is reused.
				if (!TransferComplete && !TrackTransfer.IsRunning(m_oTrack.Uri))
				{
					// The source file must exist and be non-empty under the impersonated account.
					// Otherwise a FileNotFoundException stops construction before any download
					// starts.
					using (var impersonator = new Impersonator("MemorySegment", UserEntity.FQLogonName(DataAccess.ImpersonatorFor(track.ServerFilePath)), track.ServerFilePath))
					{
						FileInfo info = new FileInfo(track.ServerFilePath);
						if (!info.Exists || info.Length == 0)
							throw new System.IO.FileNotFoundException("File created by impersonator not found " + track.ServerFilePath);
					}
					m_oOpenMemoryStreamThread = new RequestThread<string>("LoadMemoryStream", new Action<string>(path => LoadFromServer(track, startPosition, transferFile, resultFile)));
					LaunchCommon.Log("ServerTransfer:Open for " + m_sPartialFile);
					// Deleting first makes the wait below wait for a file that the new transfer
					// creates.
					File.Delete(m_sPartialFile);
					m_oOpenMemoryStreamThread.Queue(track.ServerFilePath);
					// Polls once a second with no time limit. The loop ends when the file appears,
					// and throws OperationCanceledException on cancellation or when a .final file
					// records a failure.
					while (!File.Exists(m_sPartialFile))
					{
						Thread.Sleep(1000);
						if (TransferCancelled || File.Exists(m_sPartialFileFinal))
						{
							throw new System.OperationCanceledException();
						}
					}
				}
				else
				{
					// For a complete transfer, the real file length replaces the estimate. On an
					// exception it waits one second and tries once more, and a second failure
					// propagates.
					try
					{
						if (TransferComplete)
							if (PartialFileExists)
								m_nSizeFinal = Length;
					}
					catch
					{
						Thread.Sleep(1000);
						if (TransferComplete)
							if (PartialFileExists)
								m_nSizeFinal = Length;
					}
				}
			}
			catch (OperationCanceledException) { throw; }
			catch (Exception ex)
			{
				LaunchCommon.LogError("Error Setting memory:" + track.ServerFilePath + " " + Log.FormatError(ex), ex);
				throw;
			}
		}

		/// <summary>
		/// Runs on the background thread. The .transfer file holds the partial path while the
		/// download runs and is deleted on every exit. The .result file is left empty on success or
		/// holds "Cancelled" or an error text. On failure the same text goes to .final, which makes
		/// the polling loops throw OperationCanceledException.
		/// </summary>
		private void LoadFromServer(TrackInMemDbItem track, int? startPosition, string transferFile, string resultFile)
		{
			string transferError = null;
			try
			{
				try
				{
					LaunchCommon.Log("LoadMemoryStream:" + m_sPartialFile);
					// If another transfer for the Uri is running or the Uri is cancelled, nothing
					// is downloaded and no result file is written.
					if (!TrackTransfer.IsRunning(m_oTrack.Uri))
					{
						if (!TrackTransfer.IsCancelled(m_oTrack.Uri))
						{
							LaunchCommon.Log("ServerTransfer:Start " + m_sPartialFile);
							File.Delete(m_sPartialFileFinal);
							File.Delete(transferFile);
							File.Delete(resultFile);
							File.WriteAllText(transferFile, m_sPartialFile);
							using (new TrackTransfer(m_oTrack.Uri, m_oCachedTrack))
							{
								try
								{
									LaunchCommon.LogWrite(LogCategory, "MemorySegment", "Transfer started " + m_oCachedTrack.ServerFilePath + " to " + m_sPartialFile + " quality " + m_oQuality);
								}
								catch { }
								ServerTransfer.Download(m_oCachedTrack, m_oTrack, m_sPartialFile, m_oQuality, track.ServerFileLength, startPosition);
								try
								{
									LaunchCommon.LogWrite(LogCategory, "MemorySegment", "Transfer finished " + m_oCachedTrack.ServerFilePath + " to " + m_sPartialFile + " quality " + m_oQuality);
								}
								catch { }
								File.WriteAllText(resultFile, string.Empty);
							}
						}
					}
				}
				catch (ThreadAbortException) { }
				catch (OperationCanceledException)
				{
					// Cancellation also removes the lock file, so TransferCancelled reports true
					// from then on.
					File.Delete(m_sMemoryLock);
					transferError = "Cancelled";
					try { File.WriteAllText(resultFile, "Cancelled"); }
					catch { }
					try { File.WriteAllText(m_sPartialFileFinal, "Cancelled"); }
					catch { }
				}
				catch (Exception ex)
				{
					transferError = "Error loading " + track.ServerFilePath + " " + Log.FormatError(ex);
					LaunchCommon.LogError(transferError, ex);
					try { File.WriteAllText(resultFile, transferError); }
					catch { }
					try { File.WriteAllText(m_sPartialFileFinal, transferError, Encoding.UTF8); }
					catch { }
				}
			}
			finally
			{
				// Clears the thread reference on every exit path.
				m_oOpenMemoryStreamThread = null;
				File.Delete(transferFile);
				LaunchCommon.Log("ServerTransfer:End " + m_sPartialFile);
			}
		}
		public int StartPos
		{
			get
			{
				return m_iStartPos;
			}
			set
			{
				this.m_iStartPos = value;
			}
		}
		/// <summary>
		/// Checks once a second until the partial file holds more than count bytes past
		/// startOffset, or until the complete marker exists. It then opens the file with ReadWrite
		/// sharing so the downloader can keep writing. For example, startOffset 1000 and count 4096
		/// need a file of over 5096 bytes. Throws OperationCanceledException on cancellation or
		/// when a .final file exists.
		/// </summary>
		Stream CreateStreamAfterWaitingForFileToReachStartPosition(long startOffset, int count) // Bytes
		{
			long fileSize = 0;
			while (true)
			{
				if (TransferCancelled || File.Exists(m_sPartialFileFinal))
				{
					throw new System.OperationCanceledException();
				}
				// If the partial file is missing, fileSize keeps its last value (0 at first) and
				// the loop keeps waiting.
				if (File.Exists(m_sPartialFile))
				{
					var info = new FileInfo(m_sPartialFile);
					fileSize = info.Length;
				}
				else
					LaunchCommon.Log("Cannot access Partial File " + m_sPartialFile + " during transfer in the MemoryStream.");

				if ((fileSize - startOffset) > count)
					break;

				// Once the transfer is complete, the file is opened even when fewer than count
				// bytes remain, so a read near the end returns a short count.
				if (File.Exists(m_sCompletedFile))
				{
					LaunchCommon.Log("PartialFile:" + m_sPartialFile + " size:" + fileSize + " startOffset:" + startOffset);
					break;
				}

				LaunchCommon.Log("Delay:" + m_sPartialFile + " size:" + fileSize + " startOffset:" + startOffset + " state:" + File.Exists(m_sCompletedFile));
				Thread.Sleep(1000);

			}

			Stream stream = new FileStream(m_sPartialFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

			if (startOffset > 0)
				stream.Seek(startOffset, SeekOrigin.Begin);

			return stream;
		}
		// <summary>
		// Provides access to the name of the track
		// </summary>
		public string TrackName
		{
			get
			{
				if (m_oTrack != null)
					return m_oTrack.Name;
				else
					return string.Empty;
			}
		}
		public string Name
		{
			get
			{
				return m_sName;
			}
			set
			{
				m_sName = value;
			}
		}
		// <summary>
		// Allow to test if transfer is completed
		// </summary>
		// <returns>true is transfer is complete</returns>
		public bool TransferComplete
		{
			// Complete means the complete marker and the partial file both exist and the transfer
			// is not cancelled; a marker without its partial file is deleted.
			get
			{
				if (TransferCancelled)
					return false;
				bool complete = File.Exists(m_sCompletedFile);
				if (complete)
				{
					if (!File.Exists(m_sPartialFile))
					{
						// If for any reason the file is gone
						File.Delete(m_sCompletedFile);
						return false;
					}
				}
				if (File.Exists(m_sPartialFile))
					return complete;

				return false;
			}
		}
		public bool TransferCancelled
		{
			get
			{
				// Without the lock file the transfer counts as cancelled; with it,
				// TrackTransfer.IsCancelled for the Uri decides.
				if (File.Exists(m_sMemoryLock))
					return TrackTransfer.IsCancelled(m_oTrack.Uri);
				return true;
			}
		}
		public bool PartialFileExists
		{
			get
			{
				return File.Exists(m_sPartialFile);
			}
		}
		void Completed()
		{
			try
			{
				DateTime end = DateTime.UtcNow;
				TimeSpan span = end.Subtract(dtRequest);
				int size = (int)span.TotalMilliseconds;
				LaunchCommon.Log("Response took " + size + " milliseconds e=" + m_sPartialFile);
				LaunchCommon.LogWrite("MemorySegment", "Timing", size);
				LaunchCommon.SetStatus(string.Empty);
			}
			catch { }
		}
		/// <summary>
		/// Only the first call logs the time elapsed since construction and clears the status; no
		/// file is held open here.
		/// </summary>
		public override void Close()
		{
			if (m_bClosed == false)
			{
				Completed();
				m_bClosed = true;
			}
		}
		public override bool CanRead
		{
			get
			{
				// <remarks>Return true to read MemoryStream</remarks>
				return true;
			}
		}
		public override bool CanSeek
		{
			get
			{
				return false;
			}
		}
		public override bool CanWrite
		{
			get
			{
				// <remarks>Return false because the file is readonly from the MemoryStream.</remarks>
				return false;
			}
		}
		public override void Flush()
		{
		}
		/// <summary>
		/// Reports 0 until the transfer is complete, and the partial file's size after that.
		/// </summary>
		public override long Length
		{
			get
			{
				if (File.Exists(m_sPartialFile))
				{
					if (File.Exists(m_sCompletedFile))
						return new FileInfo(m_sPartialFile).Length;
				}
				return 0;
			}
		}
		public long ServerFileDataLength
		{
			get
			{
				return m_nSizeFinal;
			}
		}
		public override long Position
		{
			get
			{
				return this.m_ulPosition;
			}
			// Assignments are ignored; Seek is what moves the read position.
			set
			{
			}
		}
		// <summary>
		// true when streams has exceed the file being transferred
		// The caller should wait until false
		// </summary>
		public bool ExceedCached
		{
			get
			{
				if (TransferComplete)
				{
					// True when the size estimate is no larger than the completed file; false
					// while the transfer is incomplete.
					return ServerFileDataLength <= Length;
				}
				return false;
			}
		}
		/// <summary>
		/// Each call opens a fresh file stream, reads from m_ulPosition and closes it, so the
		/// position lives only in m_ulPosition. A cancelled or failed transfer returns 0, which
		/// callers see as the end of the stream.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
			Stream stream = null;
			try
			{
				stream = CreateStreamAfterWaitingForFileToReachStartPosition(m_ulPosition, count);
				int size = 0;
				if (stream == null)
				{
					LaunchCommon.Log("Open stream not found.");
					return size;
				}
				size = stream.Read(buffer, offset, count);
				// A zero-byte read is logged but does not throw.
				if (size == 0)
				{
					LaunchCommon.Log("ExceedCached:" + m_ulPosition + ">=" + new FileInfo(m_sPartialFile).Length);
				}
				m_ulPosition += size;
				return size;
			}
			catch (OperationCanceledException)
			{
				LaunchCommon.Log(m_sPartialFile + " partial file is gone, assuming end of file");
				return 0;
			}
			catch (Exception e)
			{
				LaunchCommon.LogError("No more buffers" + m_oTrack.Name + " " + Log.FormatError(e));
				throw;
			}
			finally
			{
				if (stream != null)
					stream.Close();
			}
		}
		/// <summary>
		/// offset is always taken from the start of the file; origin is not consulted. The call
		/// blocks until 65535 bytes past offset exist or the transfer completes, and can throw
		/// OperationCanceledException.
		/// </summary>
		public override long Seek(long offset, SeekOrigin origin)
		{
			Stream stream = CreateStreamAfterWaitingForFileToReachStartPosition(offset, 65535);
			if (stream != null)
				stream.Close();
			m_ulPosition = offset;
			return m_ulPosition;
		}
		/// <summary>
		/// Only replaces the size estimate returned by ServerFileDataLength; no file is changed.
		/// </summary>
		public override void SetLength(long value)
		{
			m_nSizeFinal = value;
		}
		public override void Write(byte[] buffer, int offset, int count)
		{
		}
		// <summary>
		// Provides access to the quality of the original quality parser created for this request.
		// </summary>
		public string Quality
		{
			get
			{
				return m_oQuality.ToString();
			}
		}
	}
}
