/*
 * A sample test that always writes one line of output and sets its status to Failure.
 */
using System;

namespace Enterprise.Diagnostics.Monitoring.Samples
{
	[Serializable]
	public class FailTest : MonitorTestBase
	{
		public FailTest() : base("Fail") {}
		
		protected override void ExecuteTest(IMonitorResult monitorResult)
		{
			monitorResult.OutputBuilder.Append("This test always fails!");
			monitorResult.RunStatus = RunStatusEnum.Failure;
		}
	}
}
