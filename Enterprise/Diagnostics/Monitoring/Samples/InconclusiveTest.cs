/*
 * A sample test that always writes one line of output and reports an Inconclusive status, whatever
 * its parameters.
 */
using System;

namespace Enterprise.Diagnostics.Monitoring.Samples
{
	[Serializable]
	public class InconclusiveTest : MonitorTestBase
	{
		public InconclusiveTest() : base("Inconclusive") {}
		
		protected override void ExecuteTest(IMonitorResult monitorResult)
		{
			monitorResult.OutputBuilder.Append("This test is always inconclusive - it doesn't know anything.");
			monitorResult.RunStatus = RunStatusEnum.Inconclusive;
		}
	}
}
