/*
 * A sample test that implements IMonitorTest directly, without MonitorTestBase, so it has no
 * exception handling and no ExecuteTest step. RunTest returns a result built from this test,
 * already set to Success, with start and end times taken at almost the same moment and no output.
 * Unlike MonitorTestBase, FullName always joins group and name, giving "?.Success" with the
 * defaults even when the group is empty. Equality is not overridden here, so two instances compare
 * by reference. Params is exposed but never read by this class.
 */
using System;
using System.Collections.Specialized;

namespace Enterprise.Diagnostics.Monitoring.Samples
{
	[Serializable]
	public class SuccessTest : IMonitorTest
	{
		private NameValueCollection	_params = new NameValueCollection();
		private string				_name = "Success";
		private string				_group = "?";
		private string				_description = "This is a sample test that is always successful." ;
		private string				_message = "no message here" ;
		private string				_notify ;
		private string				_owner ;
        private string              _resultProfile = "default";
		
		public NameValueCollection	Params { get { return _params; } }

		public IMonitorResult		RunTest() 
                { 
                        MonitorResult result = new MonitorResult(this); 
                        result.RunStatus = RunStatusEnum.Success; 
                        result.RunDateTime = DateTime.Now; 
                        result.RunEndDateTime = DateTime.Now;
                        return result; 
                }

		public string FullName{ get { return string.Format("{0}.{1}",_group,_name); } }
		public string		Name	{ get { return _name; } set { _name = value; } }
		public string		Group	{ get { return _group; } set { _group = value; } }
		public string		Description { get { return _description; } set { _description = value; } }
		public string		Message { get { return _message; } set { _message = value; } }
		public string		Notify { get { return _notify; } set { _notify = value; } }
		public string		Owner { get { return _owner; } set { _owner = value; } }
		public string		ResultProfile { get { return _resultProfile; } set { _resultProfile = value; } }
	}
}
