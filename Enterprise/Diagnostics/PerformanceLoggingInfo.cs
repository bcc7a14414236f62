/*
 * Settings for where performance data is logged: a log type that defaults to Console, a log file
 * path and a database connection string.
 */
using System;
using System.Diagnostics.Tracing;

using System.Data.SqlClient;

namespace Enterprise.Diagnostics
{
	public enum PerformanceLogTypeEnum
	{
		Console = 0,
		File 	= 1,
		Database= 2,
	}

	public class PerformanceLoggingInfo
	{
        private PerformanceLogTypeEnum _logType = PerformanceLogTypeEnum.Console;
        public PerformanceLogTypeEnum LogType
        {
            get { return _logType; }
            set { _logType = value; }
        }

        private string _logFile = "";
        public string LogFile
        {
            get { return _logFile; }
            // A null value is stored as an empty string, so readers of LogFile and
            // LogDbConnectionString never get null.
            set { if ( value == null ) value = ""; _logFile = value; }
        }

		private string _logDbConnectionString = "";
		public string LogDbConnectionString
		{
			get { return _logDbConnectionString; }
			set { if ( value == null ) value = ""; _logDbConnectionString = value; }
		}

        public PerformanceLoggingInfo() { }
	}
}
