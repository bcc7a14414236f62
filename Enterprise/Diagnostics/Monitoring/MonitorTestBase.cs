/*
 * Base class for monitor tests: it holds a test's name, group, parameters and descriptive text,
 * and runs the test as a fixed sequence. RunTest asks CreateResult for a result object, stamps the
 * start time, calls ExecuteTest, and stamps the end time. If ExecuteTest throws, the exception is
 * caught, the status becomes Failure and the exception text is added to the output. Subclasses
 * override ExecuteTest to do the work and CreateResult to supply a different result type. Two
 * tests are equal when their FullName values match.
 */
using System;
using System.Collections.Specialized;

namespace Enterprise.Diagnostics.Monitoring
{
	[Serializable]
	public abstract class MonitorTestBase : IMonitorTest
	{
		private string					_name = "";
		private string					_group = "";
		private NameValueCollection		_params = new NameValueCollection();

		private string					_description;
		private string					_message;
		private string					_notify;
		private string					_owner;
        private string                  _resultProfile = "";

		public MonitorTestBase() {}

		public MonitorTestBase(string name)
		{
			Name = name;
		}

		public string Name { get { return _name; } set { _name = value; } }
		public string Group { get { return _group; } set { _group = value; } }
		public NameValueCollection Params { get { return _params; } }
		
		/// <summary>
		/// A non-empty group is prefixed with a dot, so group "Db" and name "Ping" give "Db.Ping";
		/// an empty or null group gives just "Ping".
		/// </summary>
		public string FullName{ get { 
				if ( Group != null && Group.Length > 0 )
					return string.Format("{0}.{1}",Group,Name);
				else
					return Name;
			}
		}

		public string Description { get { return _description; } set { _description = value; } }
		public string Message { get { return _message; } set { _message = value; } }
		public string Notify { get { return _notify; } set { _notify = value; } }
		public string Owner { get { return _owner; } set { _owner = value; } }
		public string ResultProfile { get { return _resultProfile; } set { _resultProfile = value; } }

		public IMonitorResult RunTest()
		{
			IMonitorResult result = CreateResult();
			result.RunDateTime = DateTime.Now;
			
			// No exception leaves RunTest, so a group that runs many children keeps going after
			// one of them throws.
			try
			{
				ExecuteTest(result);
			}
			catch ( Exception ex)
			{
				result.RunStatus = RunStatusEnum.Failure;
				result.OutputBuilder.Append("Exception caught while running test:\n");
				result.OutputBuilder.Append(ex.ToString());
			}

			result.RunEndDateTime = DateTime.Now;

			return result;
		}
		
		protected virtual IMonitorResult CreateResult()
		{
			return new MonitorResult(this);
		}
		
		/// <summary>
		/// The default does nothing, so RunStatus keeps whatever value CreateResult's result
		/// started with.
		/// </summary>
		protected virtual void ExecuteTest(IMonitorResult monitorResult)
		{
		}

		/// <summary>
		/// Any IMonitorTest with the same FullName counts as equal, whatever its type, and
		/// GetHashCode uses the same key so hash-based collections stay consistent.
		/// </summary>
		public override bool Equals(object obj) 
		{
			IMonitorTest otherTest = obj as IMonitorTest;
			if ( otherTest == null ) return false;

			return FullName.Equals(otherTest.FullName);
		}
		
		public override int GetHashCode() 
		{
			return FullName.GetHashCode();
		}
		
	}
}
