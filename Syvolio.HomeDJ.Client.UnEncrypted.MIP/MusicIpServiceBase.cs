using System;
using System.Net;
using System.IO;
using Enterprise.Configuration;
using System.Linq;
using System.Reflection;
using System.Web;

namespace Syvolio.HomeDJ.Client.UnEncrypted.MIP
{
	public abstract class MusicIpServiceBase
	{
		private Enterprise.Configuration.IniFile mmm;
		private string _url;

		protected MusicIpServiceBase(string serviceName, string mmmPath)
		{
			string mmmFile = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, mmmPath);
			string dir = Path.GetDirectoryName(mmmFile);
			if(Directory.Exists(dir))
			{
				// destroy any tmp files hanging around from last failed shutdown
				foreach(string tmp in Directory.GetFiles(dir, "*.tmp"))
				{
					try { File.Delete(tmp); }
					catch {}
				}
			}

			this.mmm = new Enterprise.Configuration.IniFile(mmmFile);

			int port = GetPort();
			_url = string.Format("http://localhost:{0}/{1}", port, serviceName);
		}

		protected abstract int DefaultPort { get; }

		/// <summary>
		/// A missing or empty services/port value gives DefaultPort, "12000" gives 12000, and a
		/// non-numeric value throws FormatException.
		/// </summary>
		public int GetPort()
		{
			string port = ReadIniValue("services", "port");
			int portNum = DefaultPort;
			if (string.IsNullOrEmpty(port))
				return portNum;
			if (!int.TryParse(port, out portNum))
				throw new FormatException(string.Format("Failed to part port number '{0}' to integer.", port));
			return portNum;
		}

		protected string ReadIniValue(string section, string key)
		{
			return this.mmm.ReadValue(section, key);
		}

		protected void WriteIniValue(string section, string key, string value)
		{
			this.mmm.WriteValue(section, key, value);
		}

		protected virtual string Invoke(string method, object parameters)
		{
			return Invoke(false, method, parameters);
		}

		protected virtual string InvokeApi(string method, object parameters)
		{
			return Invoke(true, method, parameters);
		}

		/// <summary>
		/// For _url ".../server" and method "songs" the URL is ".../server/songs", which isApi or
		/// method "shutdown" rewrites to ".../api/songs". An empty method leaves ".../server", and
		/// "killit" maps to ".../server/shutdown".
		/// </summary>
		protected virtual string Invoke(bool isApi, string method, object parameters)
		{
			HttpWebRequest request = null;
			HttpWebResponse response = null;
			string result = "";
			try
			{
				// Append parameters to string
				string strParams = string.Empty;
				// Each public property of an anonymous object becomes name=encoded value, joined
				// with "?" and then "&". "=True" is removed so true flags appear bare; for example
				// new { upper = true } gives "?upper".
				if (parameters != null && !(parameters is string))
				{
					// Get properties array so that I have their name and value when iterating
					PropertyInfo[] properties = parameters.GetType().GetProperties();
					var list = properties.Select(property => new
					{
						UrlParameter = property.Name + "=" + HttpUtility.UrlEncode(Convert.ToString(property.GetValue(parameters, null)))
					});

					string delim = "?";
					foreach (var param in list)
					{
						strParams += delim + param.UrlParameter.Replace("=True", string.Empty);
						delim = "&";
					}
				}
				// A string is appended verbatim, so it must carry its own leading "?".
				if (parameters is string)
				{
					strParams = parameters as string;
				}

				string url = _url;
				if (method.Length > 0)
				{
					if(method == "killit")
						url += "/shutdown";
					else
						url = url + "/" + method;
				}
				if(method == "shutdown")
				{
					// can only shut down from API
					url = url.Replace("/server/", "/api/");
				}
				if(isApi)
				{
					url = url.Replace("/server/", "/api/");
				}
				if (strParams.Length > 0)
					url += strParams;

				// Prepare Http service request
				request = (HttpWebRequest)HttpWebRequest.Create(url);

				// Get response
				response = (HttpWebResponse)request.GetResponse();

				// These replies are not read or checked.
				if (method == "shutdown" || method == "killit" || method == "flush")
					return "";
				// Stream results to a text stream
				using (StreamReader streamReader = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
				{
					string MipResponse = streamReader.ReadToEnd();
					if (!this.IsProcessed(MipResponse))
					{
						throw new ServiceErrorException(MipResponse);
					}
					else
					{
						result = MipResponse;
					}
				}
			}
			catch (WebException ex)
			{
				if (ex.Response != null)
					ex.Response.Close();
				// Web exception... just try to kill it like  windows service would
				if (method == "shutdown")
				{
					result = Invoke("killit", null);
				}
				else
				{
					throw new ServiceErrorException(ex.Status.ToString(), ex);
				}
			}
			finally
			{
				if (response != null)
					response.Close();
			}

			return result;
		}

		/// <summary>
		/// The reply is split on '-', so "MusicIP API error - no such song" yields "MusicIP API
		/// error " and counts as an error. The exact replies "failed" and "ProtocolError" count as
		/// errors too.
		/// </summary>
		private bool IsProcessed(string MipResponse)
		{
			if (((MipResponse.Split(new char[] { '-' })[0] != "MusicIP API error ") && (MipResponse != "failed")) && (MipResponse != "ProtocolError"))
			{
				return true;
			}
			return false;
		}
	}
}
