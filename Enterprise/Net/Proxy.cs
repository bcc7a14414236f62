/*
 * Chooses an HTTP proxy and installs it as WebRequest.DefaultWebProxy, keeping the chosen proxy,
 * its resolved URI and an IPv4 address in static state. Initialize picks no proxy, the system
 * proxy or a manual one, then tests it against a sample address. It sets the initialized flag only
 * when it finishes without an exception, and the read-only properties expose the proxy only after
 * that.
 */
using System;
using System.Net;
using Enterprise.Extensions;
using Enterprise.Diagnostics;

namespace Enterprise.Net
{
	public static class Proxy
	{
		#region Proprties

		static IWebProxy _proxy = null;
		static bool _isInititalized = false;
		static private string ClassName = "Proxy";
		static Uri _proxyUri = null;

		public static IPAddress ProxyAddress = null;
		public static NetworkCredential Credentials = null;

		#endregion

		#region Methods

		/// <summary>
		/// Clears the stored fields but leaves WebRequest.DefaultWebProxy as it is.
		/// </summary>
		public static void reset()
		{
			_isInititalized = false;
			_proxy = null;
			_proxyUri = null;
			ProxyAddress = null;
			Credentials = null;
		}

		/// <summary>
		/// A non-null uri always forces manual mode, so mode only chooses between none (0) and
		/// system (1) when uri is null. A mode other than 0, 1 or 2 matches no case and continues
		/// with whatever _proxy already held. Failures are logged and leave the initialized flag
		/// unchanged.
		/// </summary>
		public static void Initialize(int mode, Uri uri, string userName, string password)
		{
			Logging.LogInfo(ClassName, "Initialize", string.Format("Proxy initialization started. Url: {0}, Mode: {1}, User: {2}", uri, mode, userName));
			try
			{
				if (uri != null)
				{
					mode = 2;
				}
				switch (mode)
				{
					// Mode 0 returns before the later steps, so fields set by an earlier call are
					// left as they were.
					case 0:
						_isInititalized = true;
						Logging.LogInfo(ClassName, "Initialize", "PROXY IS DISABLED");
						return;

					case 1:
						Logging.LogInfo(ClassName, "Initialize", "Trying to find System proxy because there are no uri");
						_proxy = WebRequest.GetSystemWebProxy();
						break;

					case 2:
						if (uri == null)
						{
							throw new InvalidOperationException("Manual proxy mode requires a proxy address.");
						}
						Logging.LogInfo(ClassName, "Initialize", "Setting proxy to " + uri.ToString());
						if (string.IsNullOrEmpty(userName))
						{
							_proxy = new WebProxy(uri, BypassOnLocal: true);
							break;
						}
						Logging.LogInfo(ClassName, "Initialize", string.Format("Authenticating proxy for '{0}'.", userName));
						string[] array = userName.Split('\\');
						string domain = string.Empty;
						string userInfo = string.Empty;
						if (array.Length > 1)
						{
							domain = array[0];
							userInfo = array[1];
						}
						else
						{
							userInfo = array[0];
						}
						Credentials = new NetworkCredential(userInfo, password, domain);
						_proxy = new WebProxy(uri, BypassOnLocal: true, null, Credentials);
						break;
				}

				Logging.LogWarn($"Proxy was resolved? {_proxy != null}");

				//  Credentials
				if (_proxy != null && _proxy.Credentials == null)
				{
					// A proxy with no credentials gets the current user's default credentials.
					_proxy.Credentials = CredentialCache.DefaultCredentials;
					Logging.LogWarn("Using default user credentials");
				}

				if (_proxy != null)
				{
					string text = "http://www.google.com";
					Uri address = new Uri(text);
					// GetProxy returns the destination itself when the request would bypass the
					// proxy. A result equal to the test address therefore means no proxy applies,
					// and the proxy is dropped.
					_proxyUri = _proxy.GetProxy(address);
					bool isLocal = false;
					if ((_proxyUri == null || address.Equals(_proxyUri)) | isLocal)
					{
						Logging.LogWarn($"Proxy was reset? {text}={_proxyUri}. IsLocal? {isLocal}");
						_proxy = null;
						_proxyUri = null;
					}	
					else
					{
						Logging.LogInfo(ClassName, "Initialize", string.Format("Proxy Url: {0}", _proxyUri.ToString()));
						Logging.LogInfo(ClassName, "Initialize", string.Format("Proxy Port: {0}", _proxyUri.Port));
						Logging.LogInfo(ClassName, "Initialize", string.Format("Proxy Host: {0}", _proxyUri.Host));
						try
						{
							IPHostEntry hostEntry = Dns.GetHostEntry(_proxyUri.Host);
							foreach (IPAddress iPAddress in hostEntry.AddressList)
							{
								string stringValue = iPAddress.ToString();
								// IPv6 addresses print with colons, so this keeps the first IPv4
								// address; if there is none, ProxyAddress stays unchanged.
								if (!stringValue.Contains(":"))
								{
									ProxyAddress = iPAddress;
									break;
								}
							}
						}
						catch (Exception ex2)
						{
							Logging.LogError(string.Format("Unable to resolve proxy ip by name {0}. Error: {1}", _proxyUri.Host, ex2.Message));
							try
							{
								// When the DNS lookup fails, the host may already be a literal IP
								// address, which Parse accepts.
								ProxyAddress = IPAddress.Parse(_proxyUri.Host);
							}
							catch (Exception ex3)
							{
								Logging.LogError(string.Format("IP address {0} is invalid string. Error: {1}", _proxyUri.Host, ex3.Message));
							}
						}
					}
				}			
				if (_proxy != null)
				{
					Logging.LogInfo(ClassName, "Initialize", string.Format("Proxy URI: {0}", _proxyUri));
					//NOTE: This is the point to start using and not where when instantiating a WebClient.
					WebRequest.DefaultWebProxy = _proxy;
				}
				else
				{
					Logging.LogInfo(ClassName, "Initialize", "NO PROXY SET");
				}

				_isInititalized = true;
			}
			catch (Exception ex)
			{
				Logging.LogError("Failed to initialize proxy: " + ex.Message, ex);
			}
		}

		public static bool IsInititalized
		{
			get
			{
				return _isInititalized;
			}
		}

		/// <summary>
		/// Returns the proxy only after a successful Initialize that kept a proxy URI; otherwise it
		/// returns null.
		/// </summary>
		public static IWebProxy Instance
		{
			get
			{
				if (UseDefaultWebProxy)
				{
					return _proxy;
				}
				return null;
			}
		}

		public static Uri ProxyUri
		{
			get
			{
				if (IsInititalized)
				{
					return _proxyUri;
				}
				return null;
			}
		}

		public static bool UseDefaultWebProxy => IsInititalized && ProxyUri != null;

		/// <summary>
		/// Null whenever ProxyUri is null, including before initialization.
		/// </summary>
		public static int? ProxyPort => ProxyUri?.Port;

		#endregion

	}
}
