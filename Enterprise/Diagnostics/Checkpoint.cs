/*
 * Records a named point in time against a PerformanceTimer, capturing when it was created and
 * which app domain created it. Its name and depth are placed under the timer's path, and its
 * timing is measured from the timer's own start and from the root timer's start. Read every
 * property that goes through the timer before Dispose, because Dispose drops that reference.
 */
using System;
using System.Threading;
using System.Diagnostics.Tracing;

using System.Data.SqlClient;

namespace Enterprise.Diagnostics
{
    public class Checkpoint : IDisposable
    {
        private DateTime        _creationTime = DateTime.Now;
		private PerformanceTimer _timer;
		private String 			_name = String.Empty;
        private String          _description = String.Empty;
		private String 			_threadId;

		public Checkpoint( PerformanceTimer timer, String name )
        {
            // The field initializer already set this, but it is set again here so the time is
            // taken when the constructor runs.
            _creationTime = DateTime.Now;
			_name = name;
			_timer = timer;
			// Despite the field name, this value is the app domain's friendly name and numeric id
			// joined by a colon, not a managed thread id.
			_threadId = String.Format("{0}:{1}",Thread.GetDomain().FriendlyName,Thread.GetDomainID());

        }
        public Checkpoint( PerformanceTimer timer, String name, String description ) : this (timer,name)
        {
            _description = description;
        }

        public DateTime CreationTime { get { return _creationTime; } }
		public String Name { get { return _name; } }
		public PerformanceTimer Timer { get { return _timer; } }
		public String Path { get { return _timer.FullName ; } }
		/// <summary>
		/// An empty or null timer path gives the bare name. Otherwise the path and name are joined
		/// with a dot, so path "Root.Load" and name "Parse" give "Root.Load.Parse".
		/// </summary>
		public String FullName { get { if ( Path == null || Path.Length == 0 ) return Name; else return String.Format("{0}.{1}",Path,Name); } }
        public String Description { get { return _description; } }
        public int Depth { get { return _timer.Depth ; } }
		public String ThreadId { get { return _threadId; } }

		/// <summary>
		/// Both spans subtract a timer's InitTime from this checkpoint's creation time, so they are
		/// positive when the checkpoint was made after that timer started.
		/// </summary>
		public TimeSpan SinceRootInit { get { return CreationTime - Timer.RootTimer.InitTime; } }
		public TimeSpan SinceTimerInit  { get { return CreationTime - Timer.InitTime; } }

        public void Log()
		{	
			switch ( Timer.RootTimer.LoggingInfo.LogType )
			{
				case (PerformanceLogTypeEnum.Console ):
					break;
				case (PerformanceLogTypeEnum.File ):
					break;
				case (PerformanceLogTypeEnum.Database ):
					break;
			}
		}

		public void Dispose()
		{
			// After this, Timer is null, and Path, FullName, Depth, SinceRootInit and
			// SinceTimerInit throw NullReferenceException.
			_timer = null;
		}
	 }
}
