/*
 * A sample test whose behaviour comes from its Params: "status" sets the reported status, "wait"
 * makes it sleep, and "text" adds a plain-text attachment.
 */
using System;
using System.Text;

namespace Enterprise.Diagnostics.Monitoring.Samples
{
	[Serializable]
	public class ParamDrivenTest : MonitorTestBase
	{
		/// <summary>
		/// Enum.Parse is case-sensitive and throws on an unknown name. With no "status" entry, the
		/// last parsed value or the enum default is returned.
		/// </summary>
		public RunStatusEnum Status 
		{ 
			get 
			{
				if ( Params["status"] != null )
				{
					_status = (RunStatusEnum) Enum.Parse(typeof(RunStatusEnum),Params["status"]);
				}
				return _status; 
			}
		}
		/// <summary>
		/// Parsed on every read, so "00:00:05" gives five seconds. Bad text throws, and RunTest
		/// then marks the run as a Failure.
		/// </summary>
		public Nullable<TimeSpan> WaitTime 
		{ 
			get 
			{
				Nullable<TimeSpan> waitTime = null;

				if ( Params["wait"] != null )
				{
					waitTime = TimeSpan.Parse(Params["wait"]);
				}
				return waitTime; 
			}
		}
		
		private RunStatusEnum _status;
		
		public string AttachText
		{
			get 
			{
				string attachText = null;

				if ( Params["text"] != null )
				{
					attachText = Params["text"];
				}
				return attachText; 
			}
		}
        
        public ParamDrivenTest() : base("ParamDriven") {}
		
		protected override void ExecuteTest(IMonitorResult monitorResult)
		{
			

			monitorResult.OutputBuilder.AppendFormat("Status given : {0}\n",Status);
			if ( WaitTime.HasValue )
			{
				monitorResult.OutputBuilder.AppendFormat("Waiting for: {0}\n",WaitTime);
				System.Threading.Thread.Sleep(WaitTime.Value);
			}

			if ( AttachText != null)
			{
				MonitorResultAttachment attachment = new MonitorResultAttachment("test.txt","text/plain");
				// Characters outside ASCII are encoded as question marks.
				attachment.Bytes = System.Text.Encoding.ASCII.GetBytes(AttachText);
				monitorResult.Attachments.Add(attachment);
			}

			monitorResult.RunStatus = Status;
		}
	}
}
