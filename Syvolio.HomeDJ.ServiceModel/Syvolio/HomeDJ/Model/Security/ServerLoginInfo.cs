/*
 * Carries a server's login data as a data contract: user name and password, adapter and MAC lists,
 * address and port, versions, a ServerState and the OS version text.
 */
using System;
using Syvolio.HomeDJ.MIP;
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.Model.Security {
	[DataContract]
	public class ServerLoginInfo {
		
		/// <summary>
		/// Must be called explicitly, because no constructor calls it. It sets MACs and Adapters to
		/// empty arrays and creates a fresh ServerState. If reading the OS version throws,
		/// OSVersion stays null.
		/// </summary>
		public void init() {
			MACs = new string[] { };
			Adapters = new string[] { };
			ServerState = new ServerState();
			try {
				OSVersion = System.Environment.OSVersion.VersionString;
			} catch { }
		}

		[DataMember]
		public String UserName { get; set; }
		[DataMember]
		public String UserPassword { get; set; }

		[DataMember]
		public String[] MACs { get; set; }
		[DataMember]
		public String[] Adapters { get; set; }
		[DataMember]
		public String IpAddress { get; set; }
		[DataMember]
		public int TcpPort { get; set; }
		[DataMember]
		public String RegKey { get; set; }
		[DataMember]
		public String SoftVersion { get; set; }
		[DataMember]
		public ServerState ServerState { get; set; }
		[DataMember]
		public String ServerConfig { get; set; }
		[DataMember]
		public String OSVersion { get; set; }
	}

}
