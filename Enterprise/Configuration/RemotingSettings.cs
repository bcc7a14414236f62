using System;
using System.Collections;
using System.Reflection;
using System.Runtime.Remoting;

namespace Enterprise.Configuration
{
	/// <summary>
	/// Class for configuring Remoting.  Acts as an extension to the .NET RemotingConfiguration class
	/// for non-web Remoting scenarios.  Unlike the RemotingConfiguration class, the RemotingSettings class
	/// provides the ability to perform environment variable expansion on the .config file(s) prior to actually
	/// configuring Remoting.
	/// </summary>
	public static class RemotingSettings
	{
		/// <summary>
		/// Sequentially configure remoting based on each of the files in the semicolon-delimited filename string.
		/// </summary>
		public static void Configure(string fileName)
		{
			var files = fileName.Split(new[] { ';' });

			foreach (var file in files)
			{
				if (file != null &&
					file.Length > 0)
				{
					string sOut = file;
					sOut = ConfigurationSectionHandler.ExpandConfigFileName(sOut);
					RemotingConfiguration.Configure(sOut, false);
				}
			}
			EnvVarsConfigurationSectionHandler.ReplaceRemotingWellKnownClientType();
		}

		/// <summary>
		/// Remove any remoting configuration that has already been established
		/// (by either the system or via prior calls to RemotingSettings.Configure()).
		/// </summary>
		public static void Clear()
		{
			Type tRemotingConfigHandler = Type.GetType("System.Runtime.Remoting.RemotingConfigHandler");
			if (tRemotingConfigHandler == null)
			{
				return;
			}
			FieldInfo fiInfo = tRemotingConfigHandler.GetField("Info", BindingFlags.Static | BindingFlags.NonPublic);
			if (fiInfo == null)
			{
				return;
			}
			object objInfo = fiInfo.GetValue(null);
			if (objInfo == null)
			{
				return;
			}
			FieldInfo fi = objInfo.GetType().GetField("_remoteTypeInfo", BindingFlags.Instance | BindingFlags.NonPublic);
			if (fi == null)
			{
				return;
			}
			Hashtable ht = fi.GetValue(objInfo) as Hashtable;
			if (ht == null)
			{
				return;
			}
			ht.Clear();
		}
	}
}
