/*
 * A sample test that picks its status from a comma-separated "statuses" list by the current UTC
 * time, moving to the next entry every "timePerStatus" seconds.
 */
using System;

namespace Enterprise.Diagnostics.Monitoring.Samples
{
	[Serializable]
		public class RoundRobinTest : MonitorTestBase
	{
		public RoundRobinTest() : base("RoundRobin") {}
		
		protected override void ExecuteTest(IMonitorResult monitorResult)
		{
			int intervalInSeconds = Convert.ToInt32(Params["timePerStatus"]);
			string[] statuses = Params["statuses"].Split(',');
			RunStatusEnum[] runStatuses = new RunStatusEnum[statuses.Length];
			
			for ( int i=0; i<statuses.Length; i++ )
			{
				runStatuses[i] = (RunStatusEnum) Enum.Parse(typeof(RunStatusEnum),statuses[i]);
			}
			
			long secondsSinceEpoch = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
			// With timePerStatus 60 and statuses "Success,Failure", 125 seconds gives 125/60 = 2
			// and 2 % 2 = 0, so the status is Success. A missing or zero interval makes this
			// divide by zero, and RunTest catches that as a Failure.
			int currentSlot = (int)((secondsSinceEpoch / intervalInSeconds) % runStatuses.Length);
			currentSlot = currentSlot % runStatuses.Length;

			RunStatusEnum currentRunStatus = runStatuses[currentSlot];

			monitorResult.OutputBuilder.Append("This test round-robins through statuses!\n");
			monitorResult.OutputBuilder.AppendFormat("secs={0}, slot={1}, status={2}, \n statuses={3} [{4}]\n",secondsSinceEpoch,currentSlot,currentRunStatus,Params["statuses"],statuses.Length);
			monitorResult.RunStatus = currentRunStatus;
		}
	}
}
