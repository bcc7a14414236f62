/*
 * A monitor test named "StateManagerTest" whose run does nothing, so it keeps the result's initial
 * status.
 */
using System;


namespace Enterprise.Diagnostics.Monitoring
{
	[Serializable]
	public class StateManagerTest : MonitorTestBase
	{
		public StateManagerTest() : base("StateManagerTest") { }

		protected override void ExecuteTest(IMonitorResult monitorResult)
		{
		}
	}
}
