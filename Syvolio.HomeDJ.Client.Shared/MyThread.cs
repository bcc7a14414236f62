/*
 * Wraps a dedicated System.Threading.Thread that runs one Action<T> with an argument supplied at
 * Start, reporting unexpected exceptions through Logging and the OnError callback. The constructor
 * gathers the entry assembly name and version, a run identifier and the user name, then creates
 * the thread without starting it. Start hands the argument to run, which casts it back to T. When
 * run finishes, or when Abort is called, the thread, action and name fields are cleared, and that
 * is what makes IsAlive report false. An instance therefore runs at most once: Start after
 * completion or Abort finds no thread.
 */
using System;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using Enterprise;
using Enterprise.Diagnostics;
using Syvolio.HomeDJ.Configuration;

namespace Syvolio.HomeDJ.Client.Shared
{
    public class MyThread<T>
    {
        private Action<T> _action;
        private Thread _t;
        private string _name;
        private string _user;
        private Guid _id;
        private string _assemblyName;
        private string _version;

        /// <summary>
        /// Invoked on the worker thread, after the error is logged, for any exception other than a
        /// thread interrupt or abort.
        /// </summary>
        public Action<Exception> OnError;

        public MyThread(string name, Action<T> onRun)
        {
            _name = name;
            _assemblyName = Assembly.GetEntryAssembly().FullName;
            try
            {
                // FullName has the form "Name, Version=..., Culture=..., PublicKeyToken=...", so
                // the first comma-separated part is the simple name and the text after '=' in the
                // second part is the version; if a part is missing, the catch keeps whatever was
                // assigned so far and leaves _version null.
                var nameParts = _assemblyName.Split(',');
                _assemblyName = nameParts[0];
                _version = nameParts[1].Split('=')[1];
            }
            catch { }
            _id = Guid.NewGuid();
            try
            {
                _user = StreamerSettings.UserName;
            }
            catch { }
            try
            {
                // Falls back to the current principal's name when the setting is empty or could
                // not be read; failures here are ignored too, so _user may end up null.
                if (String.IsNullOrEmpty(_user))
                {
                    _user = Thread.CurrentPrincipal.Identity.Name;
                }
            }
            catch { }
            _action = onRun;
            // Uses the parameterized ThreadStart overload so run receives the object passed to
            // Start; the thread is not started here.
            _t = new Thread(run);
        }

        public bool IsBackground
        {
            get
            {
                // Copies the field once because run and Abort may null it on another thread
                // between the check and the use.
                var t = _t;
                return t != null && t.IsBackground;
            }
            set
            {
                if (_t != null)
                    _t.IsBackground = value;
            }
        }

        protected string Name
        {
            get
            {
                return _name;
            }
        }

        public bool DisableMonitoring { get; set; }

        public bool IsCancellationRequested { get; private set; }

        public void Abort()
        {
            // Set before anything else so the running action can poll it; it stays true even if
            // the thread had already finished.
            IsCancellationRequested = true;
            try
            {
                if (_t != null && _t.IsAlive)
                {
                    if (!DisableMonitoring)
                    {
                        logThreadEnd("Aborted");
                    }
                    // Interrupt raises ThreadInterruptedException only when the thread blocks in a
                    // wait, sleep or join, and run swallows that exception; code that never blocks
                    // is not stopped by it.
                    _t.Interrupt();
                }
            }
            catch { }
            // Cleared even if the thread is still running, so IsAlive reports false right away.
            _t = null;
            _action = null;
            _name = null;
        }

        private void run(object state)
        {
            var msg=string.Empty;
            try
            {
                if (!DisableMonitoring)
                {
                    logThreadStart();
                }
                // _action is null if Abort ran before the thread got here, in which case nothing
                // is executed.
                if (_action != null)
                    _action((T)state);
            }
            catch (ThreadInterruptedException)
            {

            }
#pragma warning disable SYSLIB0006
            catch (ThreadAbortException)
            {
            }
#pragma warning restore SYSLIB0006
            catch (Exception ex)
            {
                msg = ex.Message;
                // Name is read before finally clears it, so the message still carries the thread
                // name.
                Logging.LogError(string.Format("Thread '{0}' failed with error: '{1}'", Name, ex.Message), ex);
                if (OnError != null)
                {
                    OnError(ex);
                }
            }
            finally
            {
                if (!DisableMonitoring)
                {
                    logThreadEnd(msg);
                }
                // Releases the delegate and marks the wrapper dead, so IsAlive is false and the
                // instance cannot be started again.
                _t = null;
                _action = null;
                _name = null;
            }
        }
        public bool IsAlive
        {
            get
            {
                var t = _t;
                if (t == null)
                {
                    return false;
                }
                return t.IsAlive;
            }
        }

        private void logThreadStart()
        {

        }

        private void logThreadEnd(string msg)
        {

        }

        /// <summary>
        /// Throws if the thread has already run or been aborted, since both clear _t.
        /// </summary>
        public void Start(T arg)
        {
            _t.Start(arg);
        }
    }
}
