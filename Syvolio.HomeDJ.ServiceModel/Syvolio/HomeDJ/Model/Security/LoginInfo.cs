/*
 * A user name and password as a data contract, each serialized under its property name.
 */
using System;
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.Model.Security {
	[DataContract]
	public class LoginInfo {
		[DataMember]
		public String UserName { get; set; }
		[DataMember]
		public String Password { get; set; }
	}
}
