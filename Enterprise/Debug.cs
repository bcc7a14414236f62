namespace Enterprise
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Allows debug code to be conditionally included or excluded from the build using conditional compilation statements such as #if DEBUG &amp; #endif
    /// </summary>
    internal sealed class Debug
    {
        /// <summary>
        /// Private constructor to prevent instantiation
        /// </summary>
        private Debug() { }

        /// <summary>
        /// Only executes if FULL_DEBUG is a defined symbol in the code, to be used for great detail info during deep debugging.
        /// This symbols needs to be defined in all projects that reference this function, so as a general rule should not be included for
        /// for build configurations other than a local dev debug build if the output is destined for linkage with other projects.
        /// </summary>
        /// <param name="msg">message to send remember if this is a string use the @"C:\Path\TO\File.cs" to use character escapse on the file path for command/event log messages</param>
        [Conditional("FULL_DEBUG")]
        public static void WriteLine(string msg)
        {
            //code should be included if the FULL_DEBUG flag has been set by the compiler call.
#if FULL_DEBUG
            Console.WriteLine(msg);
#endif
        }

        /// <summary>
        /// Only included in the code for debug builds, it checks the time of the code exectuion from a given start time and outputs it as debug message.
        /// </summary>
        /// <param name="start">Start time that checkpoint is done from</param>
        /// <param name="msg">message to send remember if this is a string use the @"C:\Path\TO\File.cs" to use character escapse on the file path for command/event log messages</param>
        [Conditional("FULL_DEBUG")]
        public static void Checkpoint(DateTime start, string msg)
        {
            msg += String.Format(" Run time '{0}' ms.", DateTime.Now.Subtract(start).TotalMilliseconds);
            WriteLine(msg);
        }
    }
}
