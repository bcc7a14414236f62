/*
 * Holds the outcome of one monitor test run, and MonitorResultAttachment holds a named, MIME-typed
 * byte payload attached to it. When built from a test, the result copies that test's identity,
 * parameters, notify and profile values, so it can be read without the test. Callers fill it as
 * the run proceeds: they append text to OutputBuilder, add attachments and result parameters, and
 * set the status and the start and end times. It also records the machine and app domain in which
 * it was created.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Text;

namespace Enterprise.Diagnostics.Monitoring
{
	[Serializable]
	public class MonitorResult : IMonitorResult
	{
		private string					_testName;
		private string					_testGroup;
		private string					_testFullName;
		private string					_testOwner;
		private string					_testTypeFullName;
		private NameValueCollection		_testParams;
		private string					_testDescription;
		private string					_notify;
		private string					_resultProfile;
		
		private RunStatusEnum			_runStatus;

		private StringBuilder			_outputBuilder = new StringBuilder();

        private List<MonitorResultAttachment> _attachments = new List<MonitorResultAttachment>();
        private NameValueCollection _resultParams = new NameValueCollection();

		private DateTime				_runDateTime;
		private DateTime				_runEndDateTime;
		private string					_ranOnAppDomain;
		private string					_ranOnMachine;
		
		/// <summary>
		/// The machine and app domain are captured when the result is constructed, not when the
		/// test runs.
		/// </summary>
		public MonitorResult()
		{
			_ranOnMachine = Environment.MachineName;
			_ranOnAppDomain = AppDomain.CurrentDomain.FriendlyName;
		}

		/// <summary>
		/// Copies the test's descriptive fields at construction, so later edits to the test don't
		/// show up in this result.
		/// </summary>
		public MonitorResult(IMonitorTest test) : this()
		{
			_testName = test.Name;
			_testOwner = test.Owner;
			_testGroup = test.Group;
			_testFullName = test.FullName;
			// The parameters are copied into a new collection, so later changes to the test's
			// Params leave this snapshot unchanged.
			_testParams = new NameValueCollection(test.Params);
			_testDescription = test.Description;
			_notify = test.Notify;
			_resultProfile = test.ResultProfile;
			// Uses the runtime type, so a subclass of a test base reports its own type name.
			_testTypeFullName = test.GetType().FullName;
		}
		
		public string TestName { get { return _testName; } }
		/// <summary>
		/// These protected setters let subclasses that use the parameterless constructor fill in
		/// the test identity themselves.
		/// </summary>
		protected void SetTestName(string testName) { _testName = testName; }
		
		public string TestGroup { get { return _testGroup; } }
		protected void SetTestGroup(string testGroup) { _testGroup = testGroup; }

		public string TestFullName { get { return _testFullName; } }
		protected void SetTestFullName(string testFullName) { _testFullName = testFullName; }

		public string TestOwner { get { return _testOwner; } }
		protected void SetTestOwner(string testOwner) { _testOwner = testOwner; }

		public string TestTypeFullName { get { return _testTypeFullName; } }
		protected void SetTestTypeFullName(string testTypeFullName) { _testTypeFullName = testTypeFullName; }

		public NameValueCollection TestParams { get { return _testParams; } }
		public string TestDescription{ get { return _testDescription; } }
		public string Notify{ get { return _notify; } }
		public string ResultProfile { get { return _resultProfile; } }
		public RunStatusEnum RunStatus { get { return _runStatus; } set { _runStatus = value; } }

		/// <summary>
		/// Builds a new string from OutputBuilder on every read, so writers must append to
		/// OutputBuilder rather than set Output.
		/// </summary>
		public string Output 
		{ 
			get 
			{ 
				return OutputBuilder.ToString(); 
			}
		}

		public StringBuilder OutputBuilder { get { return _outputBuilder; } }
        public List<MonitorResultAttachment> Attachments{ get { return _attachments; } }
        public NameValueCollection ResultParams { get { return _resultParams; } }

		public DateTime RunDateTime {  get { return _runDateTime; } set { _runDateTime = value; } }
		public DateTime RunEndDateTime {  get { return _runEndDateTime; } set { _runEndDateTime = value; } }
		
		/// <summary>
		/// Gives text such as "Machine: HOST ApplDom: app.exe  ", which ends with two trailing
		/// spaces.
		/// </summary>
		public string RanOn { get { return string.Format("Machine: {0} ApplDom: {1}  ",RanOnMachine,RanOnAppDomain);} }
		public string RanOnAppDomain { get { return _ranOnAppDomain; } }
		public string RanOnMachine { get { return _ranOnMachine; } }
	}

	[Serializable]
	public class MonitorResultAttachment
	{
		private string		_name;
		private string		_mimeType;

        private byte[]		_bytes;

		public MonitorResultAttachment(string name, string mimetype)
		{
			_name = name;
			_mimeType = mimetype;
		}

		public string Name { get { return _name; } }
		public string MimeType { get { return _mimeType; } }

		/// <summary>
		/// Stays null until a caller assigns it, because the constructor sets only the name and the
		/// MIME type.
		/// </summary>
		public byte[] Bytes { get { return _bytes; } set { _bytes = value; } }
	}
}
