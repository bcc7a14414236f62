/*
 * Client for the MusicIP "api" service, on port 51965 unless mmm.ini sets one. Public methods
 * build a query, send it through the base Invoke and turn the text reply into a value. A
 * ServiceErrorException leads to one restart attempt of the primary server and then one retry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.Xml;
using Syvolio.HomeDJ.ServiceModel;
using Enterprise.Diagnostics;

namespace Syvolio.HomeDJ.Client.UnEncrypted.MIP
{
	public class ApiServices : MusicIpServiceBase
	{
		private static object _actionLock = new object();
		private static object _addLock = new object();

		/// <summary>
		/// Reset kills the primary process PrimaryServer holds, if any, and the new PrimaryServer
		/// starts one if the server is not answering, then polls until it answers. A failed retry
		/// propagates.
		/// </summary>
		protected override string Invoke(string method, object parameters)
		{
			try
			{
				
				return base.Invoke(method, parameters);
			}
			catch (ServiceErrorException)
			{
				PrimaryServer.Reset();
				PrimaryServer local = new PrimaryServer(true);
				return base.Invoke(method, parameters);
			}
		}

		/// <summary>
		/// Read by the base constructor, so it must not use instance fields.
		/// </summary>
		protected override int DefaultPort
		{
			get { return 51965; }
		}

		public ApiServices() 
			: base("api", @"mmm.ini")
		{
		}

		public void Flush()
		{
			try
			{
				this.Invoke("flush", null);
			}
			catch { }
		}

		#region Platform Specific T:Response
		public class Response
		{
			public bool Ok;
			public string Messsage;
		}
		#endregion


		public int GetCacheId()
		{
			try
			{
				// Sent as "?upper", because the base class strips "=True" from the query. Any
				// failure returns -1.
				string result = this.Invoke("cacheid", new { upper=true });
				return Convert.ToInt32(result);
			}
			catch
			{ return -1; }
		}
		private static string RemoveInvalidXmlChars(string text)
		{
			var validXmlChars = text.Where(ch => XmlConvert.IsXmlChar(ch)).ToArray();
			return new string(validXmlChars);
		}

		/// <summary>
		/// True when the first space-separated token of the reply parses to a nonzero number. An
		/// empty or unparseable reply gives false.
		/// </summary>
		public bool IsMixable(string file)
		{
			string strParams = string.Format("?song={0}", HttpUtility.UrlEncode(file));
			string status = this.Invoke("status", strParams);
			if (!string.IsNullOrEmpty(status))
			{
				string[] statusPieces = status.Split(new char[] { ' ' });
				if (statusPieces.Length > 0)
				{
					int mixableWeight = 0;
					Int32.TryParse(statusPieces[0], out mixableWeight);
					return mixableWeight != 0;
				}
			}
			return false;

		}
		/// <summary>
		/// Errors are logged and give an empty array. For mixgenre true and size 20 the query
		/// begins "?mixgenre=false&amp;size=20". Each file adds "&amp;song=" plus its encoded path,
		/// and each non-empty reply line becomes one result.
		/// </summary>
		public string[] Mix(string[] files, int size, int style, int variety, bool mixgenre, int rejectsize)
		{

			List<string> mixFiles = new List<string>();

			string mixResult = null;
			// the test logic has been reversed to maintain Enterprise Compatibility
			// but still appear logical that mixgenre means we want to mix in the genre AND that produces the opposite response to clutter
			string genreFiltering = Convert.ToString(!mixgenre).ToLower();
			string parameters = null;
			parameters = string.Format("?mixgenre={0}&size={1}&style={2}&variety={3}", genreFiltering,  size, style, variety);
			if (rejectsize > 0)
				parameters += string.Format("&rejectsize={0}&rejecttype=track", rejectsize);
			
				

			foreach (string file in files)
			{
				Logging.LogInfo(string.Format("Adding file to mix: {0}", file));
				parameters = parameters + "&song=" + HttpUtility.UrlEncode(file);
			}



			try
			{
				Logging.LogWarn("CREATE MIX: " + parameters);
				mixResult = this.Invoke("mix", parameters);
				
			}
			catch (Exception ex)
			{
				Logging.LogError(ex.Message, ex);
			}

			if (mixResult != null)
			{
				// parse out the results
				var lines = mixResult.Split(new char[] { '\n' });
				foreach (string result in lines)
				{
					if(!string.IsNullOrEmpty(result))
						mixFiles.Add(result);
				}
			}

			return mixFiles.ToArray();
		}
	}
}
