/*
 * A sample group whose constructor adds one SuccessTest and then one FailTest as its children.
 */
using System;

namespace Enterprise.Diagnostics.Monitoring.Samples
{
	[Serializable]
	public class TestGroup : MonitorTestGroupBase
	{
		public TestGroup()
		{
			MonitorTests.Add(new SuccessTest());
			MonitorTests.Add(new FailTest());
            

		}
	}
}
