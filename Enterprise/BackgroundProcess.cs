/*
 * Runs an external executable with a hidden window and all three standard streams redirected,
 * optionally as another user, and returns its exit code. Start does its work on a task that it
 * waits for, so the caller blocks until the process ends. Input is fed to stdin through a chain of
 * BeginWrite callbacks, stdout is copied through a chain of BeginRead callbacks, and stderr is
 * read whole into ErrorText. A process linked with PipeTo is started from inside Start, receives
 * this process's stdout as its input, and has its exit code merged in WaitForExit. PipeTo and
 * SetPassword take effect only if called before Start.
 */
namespace Enterprise
{
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Net;
    using System.Threading.Tasks;

    using Enterprise.Diagnostics;

	public class BackgroundProcess : IDisposable
	{
        private const int READ_BUFFER_SIZE = 4096;
        private const int WRITE_BUFFER_SIZE = 4096;

        /// <summary>
        /// Null after Dispose, which makes HasExited report true.
        /// </summary>
        private NetworkProcess _process = null;
        private BackgroundProcess _nextProcess = null;
        /// <summary>
        /// Set by Kill even when the process is already disposed; nothing in this class reads it.
        /// </summary>
        public bool Killed = false;

        private byte[] _writeStdInBuffer = null;
        private byte[] _readStdOutBuffer = null;
        public string ErrorText = null;
        /// <summary>
        /// Starts signaled so that a Wait with no read in progress returns at once; ReadFromStdOut
        /// resets it, and the read callback sets it on end of stream or failure.
        /// </summary>
        private readonly System.Threading.ManualResetEventSlim _readStdOutDone = new System.Threading.ManualResetEventSlim(true);

		public BackgroundProcess(string execuablePath, string arguments)
		{
			_process = new NetworkProcess();
			_process.StartInfo.CreateNoWindow = true;
			// Redirection in .NET requires UseShellExecute to be false, and Start depends on
			// stdin, stdout and stderr all being redirected.
			_process.StartInfo.UseShellExecute = false;
			_process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			_process.StartInfo.WorkingDirectory = Path.GetDirectoryName(execuablePath);
			_process.StartInfo.FileName = execuablePath;
			_process.StartInfo.Arguments = arguments;
			_process.StartInfo.RedirectStandardInput = true;
			_process.StartInfo.RedirectStandardOutput = true;
            _process.StartInfo.RedirectStandardError = true;
		}

        public BackgroundProcess(ProcessStartInfo startInfo)
		{
			_process = new NetworkProcess();
			// The window and redirection settings below override whatever the caller put in
			// startInfo.
			_process.StartInfo = startInfo;
            _process.StartInfo.CreateNoWindow = true;
            _process.StartInfo.UseShellExecute = false;
            _process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            _process.StartInfo.RedirectStandardInput = true;
			_process.StartInfo.RedirectStandardOutput = true;
            _process.StartInfo.RedirectStandardError = true;
        }

        public void Dispose(string reason)
        {
            Logging.LogInfo("Process disposed by " + reason);
            this.Dispose();
        }

		public void Dispose()
		{
			// Safe to repeat: a second call finds _process null and only clears it again.
			if (_process != null)
            {
				_process.Dispose();
            }
			_process = null;
		}

        public ProcessStartInfo StartInfo
        {
            get { return _process.StartInfo; }
        }

		public void SetPassword(string password)
		{
			_process.ClearTextPassword = password;
		}

        public void Kill()
        {
            Killed = true;
            if(_process != null)
                _process.Kill();
        }

		public bool HasExited
		{
			get
			{
				if (_process == null)
					return true;
				else
					return _process.HasExited;
			}
		}

        public void PipeTo(BackgroundProcess nextProcess)
        {
            _nextProcess = nextProcess;
        }

		public void WriteToStdIn(Stream inStream)
		{
			// The first chunk of up to 4096 bytes is read synchronously here; WriteStdInBuffer
			// then alternates between reading the next chunk and writing it, reusing this buffer.
			_writeStdInBuffer = new byte[WRITE_BUFFER_SIZE];

			int readCount = inStream.Read(_writeStdInBuffer, 0, _writeStdInBuffer.Length);
			_process.StandardInput.BaseStream.BeginWrite(_writeStdInBuffer, 0, readCount, new AsyncCallback(WriteStdInBuffer), inStream);
		}

        public void ReadFromStdOut(Stream outStream)
        {
            _readStdOutBuffer = new byte[READ_BUFFER_SIZE];
            // Reset must happen before BeginRead, otherwise a fast end of stream could set the
            // event before it is cleared and Wait would hang.
            _readStdOutDone.Reset();
            _process.StandardOutput.BaseStream.BeginRead(_readStdOutBuffer, 0, _readStdOutBuffer.Length, new AsyncCallback(ReadStdOutBuffer), outStream);
            // Stderr is drained on this thread while stdout is copied asynchronously, so neither
            // pipe is left unread; Wait then blocks until the stdout copy finishes.
            this.ErrorText = _process.StandardError.ReadToEnd();
            _readStdOutDone.Wait();
        }

        public int Start(NetworkCredential cred, ProcessPriorityClass priority = ProcessPriorityClass.Normal, Stream? stdInStream = null, Stream? stdOutStream = null)
        {
            // Exceptions are caught inside the task and rethrown here directly, so the caller gets
            // the original exception rather than an AggregateException from Wait.
            Exception? taskEx = null;
            int rc = 0;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Logging.LogInfo(string.Format("Staring process: {0} with args: {1}", this.StartInfo.FileName, this.StartInfo.Arguments));
                    // With null credentials the process runs under the current account.
                    if (cred != null)
                    {
                        _process.StartInfo.UserName = cred.UserName;
                        _process.ClearTextPassword = cred.Password;
                        _process.StartInfo.Domain = cred.Domain;
                    }

                    bool result = _process.Start();
                    Logging.LogInfo(string.Format("Process {0} start returned {1}. Args: {2}, User: {3}", _process.StartInfo.FileName, result, _process.StartInfo.Arguments, _process.StartInfo.UserName));

                    // Priority can only be set on a started process; if it has already exited this
                    // throws and the catch below records it.
                    _process.PriorityClass = priority;

                    if (stdInStream != null)
                    {
                        Logging.LogInfo("Process will read from stdin");
                        this.WriteToStdIn(stdInStream);
                    }

                    if (_nextProcess != null)
                    {
                        // This nested Start blocks until the next process exits, since Start
                        // always waits on its own task.
                        _nextProcess.Start(cred, priority, _process.StandardOutput.BaseStream, stdOutStream);
                    }
                    
                    if (stdOutStream != null)
                    {
                        if (_nextProcess == null)
                        {
                            Logging.LogInfo("Process will write to stdout");
                            this.ReadFromStdOut(stdOutStream);
                        }
                        else
                        {
                            Logging.LogInfo("Process will redirect to stdout to next process");
                            this.ReadFromStdOut(_nextProcess._process.StandardInput.BaseStream);
                        }
                    }
                    else
                    {
                        // With no output stream, stdout is still drained into Stream.Null, so
                        // ErrorText is filled and the method waits for the output to end.
                        this.ReadFromStdOut(Stream.Null);
                    }

                    rc = this.WaitForExit();
                }
                catch (Exception ex)
                {
                    Logging.LogError(string.Format("Process {0} with args: {1} failed error: {2} for user: {3}", _process.StartInfo.FileName, _process.StartInfo.Arguments, ex.Message, _process.StartInfo.UserName), ex);
                    taskEx = ex;
                }
            }).Wait();
            
            if(taskEx != null) 
                throw taskEx;

            return rc;
        }

		private int WaitForExit()
		{
            // Returned unchanged if the object has already been disposed.
            var rc = -19;
            if (_process != null)
            {
                _process.WaitForExit();
                rc = _process.ExitCode;
                // An exit code of 255 is treated as success.
                if (rc == 255)
                    rc = 0;

                Logging.LogInfo("Process returned " + rc.ToString() + ". Errors: " + ErrorText);
                if (_nextProcess != null)
                {
                    // Recursion follows the whole PipeTo chain. The next code wins only if it is
                    // nonzero and differs: 0 and 3 give 3, 2 and 0 give 2, 2 and 3 give 3.
                    var rc2 = _nextProcess.WaitForExit();
                    Logging.LogInfo("Next Process returned " + rc2.ToString());
                    if (rc2 != 0 && rc2 != rc)
                        rc = rc2;
                }
            }
            Logging.LogInfo("Process ended with code: " + rc.ToString());

            if (rc == -1073741819) //if a browser PDF viewer was used this is returned but it is not actually an error
                rc = 0;
            
            return rc;
		}

		private void ReadStdOutBuffer(IAsyncResult ar)
		{
            try
            {
                // Serializes callbacks, so only one read is pending at a time and the shared
                // buffer is not overwritten while it is being written out.
                lock (this)
                {
                    int readCount = 0;
                    try
                    {
                        readCount = _process.StandardOutput.BaseStream.EndRead(ar);
                    }
                    catch(IOException)
                    {
                        // A broken or cancelled read counts as end of stream, so the done event is
                        // still set below.
                        readCount = 0;
                    }
                    catch (OperationCanceledException)
                    {
                        readCount = 0;
                    }
                    
                    Stream outStream = ar.AsyncState as Stream;
                    if (readCount > 0)
                    {
                        try
                        {
                            // Each chunk is written and flushed before the next read starts. Any
                            // failure here stops the chain and releases ReadFromStdOut.
                            outStream.Write(_readStdOutBuffer, 0, readCount);
                            outStream.Flush();
                            _process.StandardOutput.BaseStream.BeginRead(_readStdOutBuffer, 0, _readStdOutBuffer.Length, new AsyncCallback(ReadStdOutBuffer), outStream);
                        }
                        catch { _readStdOutDone.Set(); }
                    }
                    else
                        _readStdOutDone.Set();
                }
            }
            catch { _readStdOutDone.Set(); }
		}

		private void WriteStdInBuffer(IAsyncResult ar)
		{
			Stream inStream = ar.AsyncState as Stream;
			// Any failure, including one while reading inStream, ends the write chain silently.
			try
			{
				_process.StandardInput.BaseStream.EndWrite(ar);

                // Once the child has exited, writing stops and stdin is left open.
                if (!_process.HasExited)
                {
                    int readCount = inStream.Read(_writeStdInBuffer, 0, _writeStdInBuffer.Length);
                    if (readCount > 0)
                    {
                        _process.StandardInput.BaseStream.BeginWrite(_writeStdInBuffer, 0, readCount, new AsyncCallback(WriteStdInBuffer), inStream);
                    }
                    else
                    {
                        // At the end of the input, stdin is flushed and closed so the child sees
                        // end of input.
                        _process.StandardInput.BaseStream.Flush();
                        _process.StandardInput.BaseStream.Close();
                    }
                }
			}
			catch { }
		}
	}
}
