/*
 * Wraps log4net behind static methods that configure it lazily on first use and write to five
 * named loggers: Error, Info, Warn, Debug and Fatal. Each public logging call checks the
 * per-thread configuring flag, runs EnsureLoaded, stops if configuration failed, then writes
 * through the matching cached ILog, swallowing every exception so nothing is thrown to the caller.
 * Configure takes the XML from Log4Net.Configuration when it is set, otherwise from a
 * log4net.config file, and disables logging when neither works. LogError with an exception also
 * raises OnLogError for new error messages, and LogException formats an exception before handing
 * it to that overload.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using log4net;
using log4net.Config;
using Enterprise;
using Enterprise.Configuration;

namespace Enterprise.Diagnostics
{
    /// <summary>
    /// Carries the exception and the final message, with inner exception messages already appended,
    /// to OnLogError handlers.
    /// </summary>
    public class LogErrorCallEventArgs : EventArgs
    {
        public Exception Exception { get; set; }
        public string Message { get; set; }
    }

    public sealed class Logging
    {

        #region Class Fields

        /// <summary>
        /// Guards the one-time configuration in EnsureLoaded and the last-published-message
        /// comparison in LogError.
        /// </summary>
        static object _lock = new object();
        static ILog errorlog;
        static ILog infolog;
        static ILog debuglog;
        static ILog fatallog;
        static ILog warnlog;
        /// <summary>
        /// Set only after log4net reports at least one logger following configuration; it is read
        /// without the lock as the fast path in EnsureLoaded.
        /// </summary>
        static bool isConfigured = false;
        /// <summary>
        /// The most recent message seen by the duplicate check in LogError; it is updated even when
        /// the exception type then stops the event.
        /// </summary>
        static string _lastPublishedErrorMessage = null;

        #endregion

        #region Private Enum for Logger

        private enum LoggerType
        {
            Error,
            Info,
            Debug,
            Warn,
            Fatal
        }

        #endregion

        #region Instance Properties

        /// <summary>
        /// Indicates whether the Logging Framework has been fully configured.
        /// </summary>
        public static bool IsConfigured
        {
            get { return isConfigured; }
        }

        #endregion

        #region Internal Properties

        /// <summary>
        /// Selects the logger for specific logging request
        /// </summary>
        /// <param name="category"></param>
        /// <returns></returns>
        internal static ILog GetLogger(
            string category
            )
        {
            return LogManager.GetLogger(category);
        }

        #endregion

        #region Private Constructor

        /// <summary>
        /// Set when no configuration source exists or configuring throws, and never cleared. From
        /// then on every logging call returns without writing and every level property reports
        /// false.
        /// </summary>
        static private bool _disabled = false;

        private Logging()
        {
        }

        /// <summary>
        /// Uses double-checked locking: the unlocked test skips the lock once configured, and the
        /// second test inside the lock stops two threads from both running Configure. While logging
        /// is disabled, isConfigured stays false, so each call takes the lock and Configure returns
        /// at once.
        /// </summary>
        public static void EnsureLoaded()
        {
            // Returns while this thread is inside Configure, so a logging call made during
            // configuration cannot re-enter it.
            if (IsConfiguring)
                return;

            if (!isConfigured)
            {
                lock (_lock)
                {
                    if (!isConfigured)
                        Configure();
                }
            }

            if (_disabled)
                return;

            // Each logger is fetched once and cached. The names match the logger elements in the
            // configuration, and a name with no element inherits the root settings.
            if (errorlog == null)
                errorlog = LogManager.GetLogger("Error");

            if (infolog == null)
                infolog = LogManager.GetLogger("Info");

            if (fatallog == null)
                fatallog = LogManager.GetLogger("Fatal");

            if (warnlog == null)
                warnlog = LogManager.GetLogger("Warn");

            if (debuglog == null)
                debuglog = LogManager.GetLogger("Debug");
        }

        /// <summary>
        /// In case that calling LogException causes an exception which trigger another log exception and causes a stack overflow
        /// </summary>
        static bool IsConfiguring { get { return _isConfiguring; } set { _isConfiguring = value; } }

        /// <summary>
        /// ThreadStatic gives each thread its own flag, so one thread configuring does not silence
        /// logging on other threads; those threads wait on the lock in EnsureLoaded instead.
        /// </summary>
        [ThreadStatic]
        static bool _isConfiguring;

        #endregion

        #region Available logging methods

        /// <summary>
        /// Raised by LogError(string, Exception) with a null sender from inside the lock on
        /// errorlog, so handlers run on the logging thread while that lock is held.
        /// </summary>
        public static event EventHandler<LogErrorCallEventArgs> OnLogError;

        /// <summary>
        /// Applies the first available source: the Log4Net.Configuration string, then
        /// log4net.config in the application base directory, then Config\log4net.config there. Any
        /// exception, including the one thrown when log4net ends up with no loggers, sets
        /// _disabled. The finally block always clears the per-thread flag.
        /// </summary>
        private static void Configure()
        {
            if (_disabled)
                return;

            try
            {
                IsConfiguring = true;

                // When the string is set, the file sources are never consulted, even if applying
                // the string fails.
                if (!string.IsNullOrEmpty(Log4Net.Configuration))
                {
                    if (!isConfigured)
                    {
                        using (MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(Log4Net.Configuration)))
                        {
                            log4net.Config.XmlConfigurator.Configure(ms);
                            // Zero current loggers after configuration counts as failure; the
                            // throw lands in the catch below and disables logging.
                            if (LogManager.GetCurrentLoggers().Length > 0)
                            {
                                isConfigured = true;
                            }
                            else
                            {
                                throw new Exception("Unable to configure log4net");
                            }
                        }
                    }

                    return;
                }

                string logfile = AppDomain.CurrentDomain.BaseDirectory + @"log4net.config";
                if (!File.Exists(logfile))
                {
                    logfile = AppDomain.CurrentDomain.BaseDirectory + @"Config\log4net.config";
                    if (!File.Exists(logfile))
                    {
                        // With neither file present, logging is disabled quietly, without an
                        // exception.
                        _disabled = true;
                        return;
                    }
                }

                using (StreamReader sr = File.OpenText(logfile))
                {
                    string originalConfig, expandedConfig;
                    originalConfig = sr.ReadToEnd();
                    expandedConfig = EnvVarsConfigurationSectionHandler.ReplaceString("log4net", originalConfig);

                    if (!isConfigured)
                    {
                        using (MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(expandedConfig)))
                        {
                            log4net.Config.XmlConfigurator.Configure(ms);
                            if (LogManager.GetCurrentLoggers().Length > 0)
                            {
                                isConfigured = true;
                            }
                            else
                            {
                                throw new Exception("Unable to configure log4net");
                            }
                        }
                    }
                }
            }
            catch
            {
                // Swallowing here keeps a bad configuration from reaching the caller; logging then
                // stays off for the rest of the process.
                _disabled = true;
                return;
            }
            finally
            {
                IsConfiguring = false;
            }
        }

        /// <summary>
        /// Registers a message of a debug level
        /// </summary>
        /// <param name="msg"></param>
        [Conditional("DEBUG")]
        public static void LogDebug(
            string msg
            )
        {
            try
            {
                if (IsConfiguring)
                    return;

                EnsureLoaded();

                if (_disabled)
                    return;

                // Because of the Conditional attribute, the compiler removes calls to LogDebug
                // from callers built without the DEBUG symbol, so nothing here runs for them.
                if (debuglog != null && debuglog.IsDebugEnabled)
                    debuglog.Debug(msg);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Registers a message of a info level. This call is thread safe.
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="msg"></param>
        public static void LogInfo(
            string className,
            string methodName,
            string msg
            )
        {
            try
            {
                if (IsConfiguring)
                    return;

                EnsureLoaded();

                if (_disabled)
                    return;

                // Formats the entry as "className:methodName->msg", so ("Proxy", "Initialize", "NO
                // PROXY SET") gives "Proxy:Initialize->NO PROXY SET".
                if (infolog != null && infolog.IsInfoEnabled)
                    infolog.Info(className + ":" + methodName + "->" + msg);
            }
            catch
            {
            }
        }

        public static void LogInfo(
            string msg
            )
        {
            try
            {
                if (IsConfiguring)
                    return;

                EnsureLoaded();

                if (_disabled)
                    return;

                if (infolog != null && infolog.IsInfoEnabled)
                    infolog.Info(msg);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Registers a message of a warn level. This call is thread safe.
        /// </summary>
        /// <param name="msg"></param>
        public static void LogWarn(
            string msg
            )
        {
            try
            {
                if (IsConfiguring)
                    return;

                EnsureLoaded();

                if (_disabled)
                    return;

                if (warnlog != null)
                {
                    // Locks on the logger instance itself, so Warn writes from different threads
                    // run one at a time.
                    lock (warnlog)
                    {
                        // Check that it's enabled first.
                        if (warnlog.IsWarnEnabled)
                            warnlog.Warn(msg);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Registers a message of a error level. This call is thread safe.
        /// </summary>
        /// <param name="msg"></param>
        public static void LogError(
            string msg
            )
        {
            try
            {
                if (IsConfiguring)
                    return;

                EnsureLoaded();

                if (_disabled)
                    return;

                if (errorlog != null)
                {
                    lock (errorlog)
                    {
                        // Check that it's enabled first.
                        if (errorlog.IsErrorEnabled)
                            errorlog.Error(msg);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Registers a message of a error level. This call is thread safe.
        /// </summary>
        /// <param name="msg"></param>
        public static void LogError(
            string msg,
            Exception ex
            )
        {
            try
            {
                // Exit if confiing
                if (IsConfiguring)
                    return;

                // BusinessException instances are never logged or published through this overload.
                if (ex is BusinessException)
                    return;

                EnsureLoaded();

                if (_disabled)
                    return;

                if (errorlog != null)
                {
                    lock (errorlog)
                    {
                        // Check that it's enabled first.
                        if (errorlog.IsErrorEnabled)
                        {
                            // Appends each inner exception's message from outermost to innermost.
                            // An exception with inner "a", whose own inner is "b", turns msg "Save
                            // failed" into "Save failed InnerException: a InnerException: b". A
                            // null ex throws here, and the catch drops the entry without writing.
                            for (var inEx = ex.InnerException; inEx != null; inEx = inEx.InnerException)
                            {
                                msg += " InnerException: " + inEx.Message;
                            }

                            errorlog.Error(msg, ex);

                            // The comparison uses the message with inner messages appended. The
                            // same error repeated back to back publishes once, while two
                            // alternating messages each publish every time.
                            var publish = false;
                            lock (_lock)
                            {
                                if (msg != _lastPublishedErrorMessage)
                                {
                                    _lastPublishedErrorMessage = msg;

                                    publish = true;
                                }
                            }

                            // These exception types are written to the log but not published,
                            // although they still replace the last-published message above.
                            if (ex is System.Threading.ThreadAbortException ||
                                ex is FileNotFoundException ||
                                ex is DirectoryNotFoundException ||
                                ex is InvalidDataException ||
                                ex is OperationCanceledException)
                            {
                                publish = false;
                            }

                            if (publish && OnLogError != null)
                            {
                                OnLogError(null, new LogErrorCallEventArgs()
                                {
                                    Exception = ex,
                                    Message = msg
                                });
                            }


                            // For a StackOverflowException, a second error entry records the stack
                            // of the current logging call, captured with file and line information
                            // where symbols allow.
                            if (ex is StackOverflowException)
                            {
                                StackTrace sTrace = new StackTrace(true);
                                errorlog.Error("StackOverflow logging stack: " + sTrace.ToString());
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Registers a message of a fatal level
        /// </summary>
        /// <param name="msg"></param>
        public static void LogFatal(
            string msg
            )
        {
            try
            {
                if (IsConfiguring)
                    return;

                EnsureLoaded();

                if (_disabled)
                    return;

                if (fatallog != null)
                {
                    lock (fatallog)
                    {
                        // Check that it's enabled first.
                        if (fatallog.IsFatalEnabled)
                            fatallog.Fatal(msg);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Determines whether the Debug level is enabled for logging.
        /// </summary>
        /// <value>
        /// <c>true</c> if the Debug level is enabled for logging; otherwise, <c>false</c>.
        /// </value>
        public static bool IsDebugLevelEnabled
        {
            // Calls EnsureLoaded, so reading this property can trigger configuration, and any
            // failure yields false. Unlike the logging methods, it does not check IsConfiguring
            // first.
            get
            {
                try
                {
                    EnsureLoaded();

                    if (_disabled)
                        return false;

                    if (debuglog != null)
                        return debuglog.IsDebugEnabled;

                    return false;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Determines whether the Information level is enabled for logging.
        /// </summary>
        /// <value>
        /// <c>true</c> if the Information level is enabled for logging; otherwise, <c>false</c>.
        /// </value>
        public static bool IsInfoLevelEnabled
        {
            get
            {
                try
                {
                    EnsureLoaded();

                    if (_disabled)
                        return false;

                    if (infolog != null)
                        return infolog.IsInfoEnabled;

                    return false;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Determines whether the Warning level is enabled for logging.
        /// </summary>
        /// <value>
        /// <c>true</c> if the Warning level is enabled for logging; otherwise, <c>false</c>.
        /// </value>
        public static bool IsWarnLevelEnabled
        {
            get
            {
                try
                {
                    EnsureLoaded();

                    if (_disabled)
                        return false;

                    if (warnlog != null)
                        return warnlog.IsWarnEnabled;

                    return false;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Determines whether the Error level is enabled for logging.
        /// </summary>
        /// <value>
        /// <c>true</c> if the Error level is enabled for logging; otherwise, <c>false</c>.
        /// </value>
        public static bool IsErrorLevelEnabled
        {
            get
            {
                try
                {
                    EnsureLoaded();

                    if (_disabled)
                        return false;

                    if (errorlog != null)
                        return errorlog.IsErrorEnabled;

                    return false;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Determines whether the Fatal level is enabled for logging.
        /// </summary>
        /// <value>
        /// <c>true</c> if the Fatal level is enabled for logging; otherwise, <c>false</c>.
        /// </value>
        public static bool IsFatalLevelEnabled
        {
            get
            {
                try
                {
                    EnsureLoaded();

                    if (_disabled)
                        return false;

                    if (fatallog != null)
                        return fatallog.IsFatalEnabled;

                    return false;
                }
                catch
                {
                    return false;
                }
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// LogManager.Shutdown closes the appenders. isConfigured and the cached loggers are not
        /// reset, so later calls still go through the same loggers.
        /// </summary>
        internal static void Close()
        {
            //Close the log4net appender to release any held resources
            LogManager.Shutdown();
        }

        /// <summary>
        /// Both overloads end in WriteToLog4Net, which adds the source type and a memory figure and
        /// then calls LogError(string, Exception).
        /// </summary>
        internal static void LogException(
            Exception ex,
            object source
            )
        {
            WriteToLog4Net(
                ex,
                source
                );
        }

        internal static void LogException(
            Exception ex
            )
        {
            LogException(
                ex,
                null
                );
        }

        /// <summary>
        /// Builds one multi-line message so it is written as a single entry: the exception type
        /// name, the source object's full type name or "Unknown", the exception message, and
        /// GC.GetTotalMemory divided by 1000. For example, 2,500,000 bytes reports 2500. Memory is
        /// read without forcing a collection.
        /// </summary>
        private static void WriteToLog4Net(
            Exception ex,
            object sourceObject
            )
        {
            // Get Source Information...
            if (ex is BusinessException)
                return;

            string sourceObjectName = "Unknown";
            if (sourceObject != null)
            {
                sourceObjectName = sourceObject.GetType().FullName;
            }

            // Now Memory Alloc Information
            long memAlloc = GC.GetTotalMemory(false) / 1000;

            // Log Everything in One pice (to minimize interleaving with other messages)
            LogError("\r\n" + ex.GetType().Name + " in " + sourceObjectName + "\r\n"
                + ex.Message + "\r\n"
                + "Memory Allocated (KB): " + memAlloc.ToString(System.Globalization.CultureInfo.CurrentCulture)
                + "\n\r", ex
            );
        }

        /// <summary>
        /// Sets a log4net thread context property for the calling thread only, which layouts can
        /// print with a property pattern.
        /// </summary>
        public static void SetThreadProperties(string key, object value)
        {
            log4net.ThreadContext.Properties[key] = value;
        }

        #endregion

    }
}
