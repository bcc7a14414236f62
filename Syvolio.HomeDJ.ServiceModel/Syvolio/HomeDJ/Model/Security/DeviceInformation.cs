/*
 * Describes a client device as a data contract: identifiers, phone and network details, SIM
 * details, model, screen size and density, and software version. It is a plain property bag with
 * no logic. Every member is a DataMember, so all of them are serialized. The phone and network
 * type codes are plain integers whose meanings are not defined here.
 */
using System;
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.Model.Security
{
	[DataContract]
	public class DeviceInformation
	{
		[DataMember]
		public String DeviceID { get; set; }
		[DataMember]
		public String PhoneNumber { get; set; }
		[DataMember]
		public String DeviceSoftwareVersion { get; set; }
		[DataMember]
		public int PhoneType { get; set; }

		[DataMember]
		public String NetworkOperator { get; set; }
		[DataMember]
		public String NetworkOperatorName { get; set; }
		[DataMember]
		public int NetworkType { get; set; }
		[DataMember]
		public String NetworkCountryIso { get; set; }

		[DataMember]
		public String SimSerialNumber { get; set; }
		[DataMember]
		public String SimCountryIso { get; set; }
		[DataMember]
		public String SimOperatorName { get; set; }

		[DataMember]
		public String SubscriberId { get; set; }
		[DataMember]
		public String Device { get; set; }
		[DataMember]
		public String Model { get; set; }

		[DataMember]
		public int ScreenWidth { get; set; }
		[DataMember]
		public int ScreenHeight { get; set; }
		[DataMember]
		public float ScreenDensity { get; set; }

		[DataMember]
		public String SoftwareVersion { get; set; }
	}

}
