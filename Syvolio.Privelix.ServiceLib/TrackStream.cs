/*
 * Presents a track, converted on demand into a temp file, as a read-only Stream that can be read
 * while the conversion is still writing. The constructor derives the output and marker file names,
 * estimates a size, and then either starts a background conversion thread and blocks until the
 * output file appears, or takes the length of an existing finished file. Threads coordinate
 * through marker files beside the output. A missing .ctl file means cancelled, .ctl.done marks a
 * finished file, .ctl.err marks a conversion error, and .running/.running.complete follow the
 * conversion thread. Each Read and Seek polls until enough bytes or the done marker exist, opens a
 * fresh shared FileStream at the tracked offset, and closes it again. Close reports analytics
 * once.
 */
using System;
using System.IO;
using Enterprise.Diagnostics;
using Enterprise;
using Syvolio.HomeDJ.Client.Shared;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.ServiceModel.RelayContracts;
using Syvolio.HomeDJ.ServiceModel.Utils;
using System.Threading;
using System.Diagnostics;
using StatusInMemFiles = Syvolio.HomeDJ.Client.Shared.StatusInMemFiles;

namespace Syvolio.Privelix.ServiceLib
{
    /// <summary>
    /// Position is only a byte counter; the backing file is reopened on every Read and Seek.
    /// </summary>
    public class TrackStream : Stream
    {
        /// <summary>
        /// Starts as an estimate and is replaced by the real length when a finished file already
        /// exists. Size exposes it, and SetLength overwrites it.
        /// </summary>
        private long fileSize = -1;
        private static string ClassName = "TrackStream";

        private string _toFile, _doneFile, _ctlFile;
        QualityParser _quality;
        TrackInMemDbItem _track;
        ConverterLock.ConverterLockKey _key;
        /// <summary>
        /// Kept with a trailing separator so file names can be appended directly.
        /// </summary>
        static string _tempFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp") + Path.DirectorySeparatorChar;
        MyThread<string> _thread;
        DateTime _startTime;
        private string _converterErrorFile;
        public int StartPos { get; set; }

        // Analytics
        private long _totalBytes;
        private bool _analyticsFailed;
        private bool _analyticsCancelled;
        private long _startupMilliseconds = -1;
        /// <summary>
        /// Kept as an int so Interlocked.Exchange can claim the single analytics report.
        /// </summary>
        private int _analyticsReported; // 0 = not yet, 1 = reported
        /// <summary>
        /// Started by the field initializer before the constructor body runs, so the startup time
        /// includes any wait for conversion inside the constructor.
        /// </summary>
        private readonly Stopwatch _streamElapsed = Stopwatch.StartNew();

        public TrackStream(TrackInMemDbItem track, int quality, int? gain)
        {
            string runningFile, runningCompleteFile, errorMessage;

            _startTime = DateTime.Now;

            this._track = track;
            _totalBytes = 0;

            try
            {
                // Clears the killed flag left by an earlier stream for this track, so it does not
                // cancel this one at once.
                ConverterLock.ClearKilledFlag(_track.TrackId);
                StatusInMemFiles.StreamStatusFile.UpdateStatus(string.Format("Streaming: {0}", track.Name));
                this._quality = new QualityParser(quality);

                this._key = new ConverterLock.ConverterLockKey(track.SourceFilePath, _toFile, track.StartTime, track.Duration);

                Name = StreamFileRequestExt.GetConversionFileName(new Syvolio.HomeDJ.ServiceModel.RelayContracts.StreamFileRequest(), track.SourceFilePath, track.StartTime, track.Duration, this._quality, gain.HasValue ? gain.Value : 0);
                // For a conversion name N, the files are Temp/N (output), N.ctl, N.ctl.done,
                // N.ctl.err, N.running and N.running.complete.
                _toFile = _tempFolder + Name;
                _ctlFile = _toFile + ".ctl";
                _doneFile = _ctlFile + ".done";
                _key.TempFile = _toFile;
                errorMessage = null;
                _converterErrorFile = _toFile + ".ctl.err";
                runningFile = _toFile + ".running";
                runningCompleteFile = runningFile + ".complete";

                long bps = this._quality.ToBitrate();
                long secs = track.Seconds;
                // The estimate uses the duration plus 30 seconds. For example, a bitrate of 128
                // and a 200-second track give 128 × 230 × 1000 / 8 = 3,680,000 bytes.
                long estLength = (bps * (secs + 30) * 1000) / 8;
                fileSize = estLength;

                Logging.LogInfo(ClassName, "TrackStream", string.Format("Starting stream file: {0}", track.SourceFilePath));
                // A new conversion starts only when no finished output exists and no conversion is
                // running for this track id.
                if (!IsConverted && !ConverterLock.IsRunning(_track.TrackId))
                {
                    // The source is checked under the share's credentials; a zero-length source
                    // counts as not found.
                    using (new Impersonator("TrackStream", StreamerSettings.GetCredential(Utilities.GetUNCShare(track.SourceFilePath)), track.SourceFilePath))
                    {
                        FileInfo src = new FileInfo(track.SourceFilePath);
                        if (!src.Exists || src.Length == 0)
                        {
                            throw new FileNotFoundException(string.Format("File not found: {0}", track.SourceFilePath));
                        }
                    }

                    this._thread = new MyThread<string>("TrackStream_Convert", arg =>
                    {
                        try
                        {
                            Logging.LogInfo("Conversion thread started for: " + _toFile);
                            // Checked again inside the thread, because another stream may have
                            // started a conversion, or the track may have been killed, since the
                            // first check.
                            if (!ConverterLock.IsRunning(_track.TrackId) && !ConverterLock.IsKilled(_track.TrackId))
                            {
                                Logging.LogInfo("Conversion thread running for: " + _toFile);
                                FileUtils.Delete(_converterErrorFile);
                                FileUtils.Delete(runningFile);
                                FileUtils.Delete(runningCompleteFile);
                                // The running marker holds the output path and is removed in
                                // finally; the complete marker is empty on success and holds the
                                // error text on failure.
                                File.WriteAllText(runningFile, _toFile);

                                using (new ConverterLock(_track.TrackId, _key))
                                {
                                    try { Logging.LogInfo(ClassName, "TrackStream", string.Format("Track Stream is Starting conversion of {0} to {1}. Quality: {2}", _key.SourceFilePath, _toFile, _quality)); }
                                    catch { }
                                    Converter.Convert(_key, _track, _toFile, _quality, track.Bitrate, gain);
                                    try { Logging.LogInfo(ClassName, "TrackStream", string.Format("Conversion completed of {0} to {1}. Quality: {2}", _key.SourceFilePath, _toFile, _quality)); }
                                    catch { }
                                    File.WriteAllText(runningCompleteFile, string.Empty);
                                }
                            }
                        }
                        catch (ThreadAbortException)
                        {
                        }
                        catch (OperationCanceledException)
                        {
                            // Deleting the control file makes IsCanceled true for every reader of
                            // this output. The error file makes the waiting loops throw.
                            FileUtils.Delete(_ctlFile);
                            errorMessage = "OperationCanceledException";
                            try { File.WriteAllText(runningCompleteFile, "OperationCanceledException"); }
                            catch { }
                            try
                            {
                                File.WriteAllText(_converterErrorFile, "OperationCanceledException");
                            }
                            catch
                            {
                            }
                        }
                        catch (Exception ex)
                        {
                            // A general failure writes the error file while the control file stays
                            // in place, so Read reports it as an IOException rather than a quiet
                            // cancel.
                            errorMessage = string.Format("Failed to convert file '{0}'. Error: {1}.", track.SourceFilePath, ex.Message);
                            Logging.LogError(errorMessage, ex);
                            try { File.WriteAllText(runningCompleteFile, errorMessage); }
                            catch { }
                            try
                            {
                                File.WriteAllText(_converterErrorFile, errorMessage, System.Text.Encoding.UTF8);
                            }
                            catch
                            {
                            }
                        }
                        finally
                        {
                            // Runs on every outcome, so the running marker never outlives the
                            // thread.
                            this._thread = null;
                            FileUtils.Delete(runningFile);
                            Logging.LogInfo("Conversion thread ended for: " + _toFile);
                        }
                    }
                    );
                    Logging.LogInfo("Starting conversion thread for: " + _toFile);
                    // Old output is deleted first, so the wait loop below only sees the file of
                    // this conversion.
                    FileUtils.Delete(_toFile);
                    this._thread.Start(track.SourceFilePath);

                    // Blocks the constructor, checking once a second, until the converter creates
                    // the output. A cancel or an error file ends the wait with
                    // OperationCanceledException.
                    while (!File.Exists(_toFile))
                    {
                        Thread.Sleep(1000);
                        if (IsCanceled || File.Exists(this._converterErrorFile))
                        {
                            throw new OperationCanceledException();
                        }
                    }
                }
                else
                {
                    try
                    {
                        // If reading the length throws, the read is retried once after a
                        // one-second pause.
                        if (IsConverted && IsExist)
                        {
                            fileSize = this.Length;
                        }
                    }
                    catch
                    {
                        Thread.Sleep(1000);
                        if (IsConverted && IsExist)
                        {
                            fileSize = this.Length;
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is passed through without being logged as a conversion failure.
                throw;
            }
            catch (Exception ex)
            {
                Logging.LogError(string.Format("Conversion failed for file {0}. Error: {1}", track.SourceFilePath, ex.Message), ex);
                throw;
            }
        }

        /// <summary>
        /// Polls once a second until at least size bytes exist past toPosition, or the done marker
        /// says no more will come. For example, with toPosition 1000 and size 4096, a 3000-byte
        /// file waits until the file reaches 5096 bytes. If the done marker appears first, the
        /// stream is returned at 1000 with 2000 bytes left. The local fileSize shadows the field.
        /// </summary>
        private Stream GetStream(long toPosition, int size)
        {
            FileInfo fi;
            Stream ret;

            long fileSize = 0;
            while (true)
            {
                if (this.IsCanceled || File.Exists(_converterErrorFile))
                {
                    throw new OperationCanceledException();
                }
                if (File.Exists(_toFile))
                {
                    fi = new FileInfo(_toFile);
                    fileSize = fi.Length;
                }
                else
                {
                    Logging.LogInfo("File: " + _toFile + " not exists yet");
                }

                if (fileSize - toPosition >= size)
                {
                    break;
                }
                if (File.Exists(_doneFile))
                {
                    Logging.LogInfo("End of file: " + _toFile + " length: " + fileSize.ToString() + " pos: " + toPosition.ToString());
                    break;
                }
                Logging.LogInfo("Waiting for data: " + _toFile + " length: " + fileSize.ToString() + " pos: " + toPosition.ToString() + " converted? " + File.Exists(_doneFile).ToString());
                Thread.Sleep(1000);
            }

            // FileShare.ReadWrite lets the file open while the converter is still writing to it.
            ret = new FileStream(_toFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            if (toPosition > 0)
            {
                ret.Seek(toPosition, SeekOrigin.Begin);
            }
            return ret;
        }

        public string Title { get { if (this._track != null) return _track.Name; else return string.Empty; } }
        public string Name { get; set; }

        public bool IsConverted
        {
            get
            {
                if (this.IsCanceled)
                {
                    return false;
                }
                bool doneFile = File.Exists(this._doneFile);
                // A done marker without its output file is stale; it is deleted so the track gets
                // converted again.
                if (doneFile && !File.Exists(this._toFile))
                {
                    FileUtils.Delete(this._doneFile);
                    return false;
                }
                return File.Exists(this._toFile) && doneFile;
            }
        }
        /// <summary>
        /// Cancelled when the control file is gone or the track id has been killed.
        /// </summary>
        public bool IsCanceled { get { return !File.Exists(this._ctlFile) || ConverterLock.IsKilled(_track.TrackId); } }
        public bool IsExist { get { return File.Exists(this._toFile); } }

        /// <summary>
        /// Logs the stream duration, reports analytics at most once, and clears the status file.
        /// Errors are swallowed, so Close never throws.
        /// </summary>
        private void InnerClose()
        {
            try
            {
                int duration = (int)DateTime.Now.Subtract(this._startTime).TotalMilliseconds;
                Logging.LogInfo("STREAM CLOSED AFTER " + duration.ToString() + " ms for " + _toFile);

                // Analytics: stream (fire once)
                if (System.Threading.Interlocked.Exchange(ref _analyticsReported, 1) == 0)
                {
                    GA.RecordStream(
                        _analyticsFailed,
                        _analyticsCancelled,
                        this._startupMilliseconds
                    );
                }
                StatusInMemFiles.StreamStatusFile.UpdateStatus(string.Empty);
            }
            catch { }
        }

        private bool _closed;
        /// <summary>
        /// Guarded by _closed so repeated Close or Dispose calls skip InnerClose.
        /// </summary>
        public override void Close()
        {
            if (!_closed)
            {
                InnerClose();
                _closed = true;
            }
        }

        #region Stream implementation
        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return false; } }
        public override void Flush() { }
        /// <summary>
        /// Returns 0 until the done marker exists, so IsEOF stays false while the conversion is
        /// running.
        /// </summary>
        public override long Length
        {
            get
            {
                if (File.Exists(_toFile) && File.Exists(_doneFile))
                {
                    return new FileInfo(_toFile).Length;
                }
                return 0;
            }
        }

        public long Size { get { return this.fileSize; } }

        public override long Position
        {
            get { return _totalBytes; }
            // Assignments are ignored; only Read and Seek move the offset.
            set { }
        }

        public bool IsEOF
        {
            get { return IsConverted && Length <= Position; }
        }

        /// <summary>
        /// Each call waits until count bytes past the current offset exist or the conversion is
        /// done. It then reads from a freshly opened stream and advances the counter by the bytes
        /// read, so 0 signals end of stream.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            Stream stream = null;
            try
            {
                stream = GetStream(_totalBytes, count);
                if (stream == null)
                {
                    Logging.LogInfo("Read got no stream. Returning 0");
                    return 0;
                }
                int read = stream.Read(buffer, offset, count);

                // Record startup time at first non-zero read
                if (read > 0 && _startupMilliseconds < 0)
                {
                    _startupMilliseconds = _streamElapsed.ElapsedMilliseconds;
                }

                if (read == 0)
                {
                    Logging.LogInfo("Read 0 bytes. Done with stream. Total bytes sent: " + _totalBytes.ToString() + " FileSize: " + new FileInfo(this._toFile).Length.ToString());
                }
                _totalBytes += read;
                return read;
            }
            catch (OperationCanceledException)
            {
                // A conversion error with the control file still present is surfaced as
                // IOException. A real cancellation ends the stream by returning 0.
                if (!this.IsCanceled && File.Exists(_converterErrorFile))
                {
                    this._analyticsFailed = true;
                    Logging.LogError(string.Format("Failed to send '{0}' due to a conversion error", this._track.Name));
                    throw new IOException("Conversion failed for " + this._toFile);
                }
                this._analyticsCancelled = true;
                Logging.LogInfo(this._toFile + " is canceled");
                return 0;
            }
            catch (Exception ex)
            {
                this._analyticsFailed = true;
                Logging.LogError(string.Format("Failed to send '{0}' due to an error: '{1}'", this._track.Name, ex.Message));
                throw;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Dispose();
                }
            }
        }

        /// <summary>
        /// The origin is ignored, and offset is always taken as an absolute position. The call
        /// waits until offset plus 65535 bytes exist or the conversion is done, then moves the
        /// counter.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            var stream = GetStream(offset, 65535);
            if (stream != null)
            {
                stream.Close();
            }
            _totalBytes = offset;
            return _totalBytes;
        }
        
        /// <summary>
        /// This only changes the Size estimate; the backing file is not touched.
        /// </summary>
        public override void SetLength(long value)
        {
            fileSize = value;
        }

        public override void Write(byte[] buffer, int offset, int count) { }
        #endregion

        /// <summary>
        /// Taken from the quality the stream was created with.
        /// </summary>
        public string MimeType { get { return this._quality.MimeType; } }
    }
}
