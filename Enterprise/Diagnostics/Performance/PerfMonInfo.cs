/*
 * Configuration section handler that passes "PerfMon" to its base and reports PerfMonInfo as the
 * type to build.
 */
using System;

using System.Data.SqlClient;

namespace Enterprise.Diagnostics.Performance
{
	public class PerfMonContextConfigurationSectionHandler : Enterprise.Configuration.ConfigurationSectionHandler
	{
		public PerfMonContextConfigurationSectionHandler() : base("PerfMon") {}
	
		protected override Type DataType
		{
			get { return typeof(PerfMonInfo); }
		}
	
	}

}
