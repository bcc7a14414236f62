/*
 * Finds image URLs for an artist and album and writes them to an output file named by the
 * command-line argument. Main reads a control file, builds a query, and first tries a per-query
 * cache file in the user temp folder. On a miss it fetches the results page with GetString, parses
 * rg_meta divs into Metadata and filters them. It then writes the URLs to both the output and the
 * cache. The output holds one URL per line, nothing when none match, or an ERROR line followed by
 * the message.
 */
using Enterprise.Diagnostics;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using System.Reflection;
using System.Security.Cryptography;
using System.Web;
using Syvolio.Privelix.RestClients;
using Syvolio.HomeDJ.Configuration;

namespace Syvolio.Privelix.WebArt
{
	class Program
	{
		public static string HashToFileNameCI(string value)
		{
			return Crypto.HashToFileNameCI(value);
		}
		static string ClassName = "Program";
		/// <summary>
		/// This is built once at type initialization, so SearchUrl and its environment variable are
		/// read a single time per process. {0} receives the URL-encoded query.
		/// </summary>
		static string format = SearchUrl() + "?q={0}&safe=active&as_st=y&tbm=isch&source=lnt&tbs=isz:ex,iszw:500,iszh:500";

		// PRIVELIX_WEBART_SEARCH (a URL) points the image search at another page, e.g. one of the central-server stand-in.
		static string SearchUrl()
		{
			var setting = Environment.GetEnvironmentVariable("PRIVELIX_WEBART_SEARCH")?.Trim();
			return string.IsNullOrEmpty(setting) ? "https://www.google.com/search" : setting;
		}

		/// <summary>
		/// Exactly one argument is required; with any other count the process exits without writing
		/// an output file. The argument names TEMP\&lt;arg&gt;.ctl for input and
		/// TEMP\&lt;arg&gt;.out for results, both under the application base directory.
		/// </summary>
		static void Main(string[] args)
		{
			if (args.Length != 1)
				return;

			LogInit.Init(Assembly.GetExecutingAssembly());
			UnityConfig.Register();
			Enterprise.Net.Proxy.Initialize(StreamerSettings.ProxyMode, StreamerSettings.ProxyAddress, StreamerSettings.ProxyUserName, StreamerSettings.ProxyPassword);

			var ctlFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TEMP", args[0] + ".ctl");
			var outFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TEMP", args[0] + ".out");
			var urls = new List<string>();

			try
			{
				var controlLines = File.ReadAllLines(ctlFilePath, Encoding.UTF8);
				// With fewer than three lines the run ends without writing an output file. Line
				// one is the artist and line two the album.
				if (controlLines.Length < 3)
					return;
				var artistName = controlLines[0];
				var albumName = controlLines[1];
				var songName = string.Empty;

                for (; ; )
                {

                    // For example, artist "Artist", album "Album" and an empty song give "Artist
                    // Album " with a trailing space, and that exact string is what the cache file
                    // name is hashed from.
                    var query = string.Format("{0} {1} {2}", artistName, albumName, songName);

                    Logging.LogInfo(ClassName, "Main", "Search string: " + query);

                    // Cache entries live in a Privelix folder under the user temp path, one file
                    // per query hash. Directory creation failures are ignored, so later reads miss
                    // and writes fail quietly.
                    string cachedFilePath = Path.Combine(System.IO.Path.GetTempPath(), "Privelix", HashToFileNameCI(query) + ".tmp");
                    var cachedFilesDirectory = System.IO.Path.GetDirectoryName(cachedFilePath);

                    try { if (!System.IO.Directory.Exists(cachedFilesDirectory)) System.IO.Directory.CreateDirectory(cachedFilesDirectory); } catch { }

                    string[] downloadedLines = new string[] { };

                    try
                    {
                        if (System.IO.File.Exists(cachedFilePath))
                            downloadedLines = System.IO.File.ReadAllLines(cachedFilePath, Encoding.UTF8) ?? new string[] { };
                    }
                    catch { }

                    // An empty or unreadable cache file counts as a miss. A hit is copied straight
                    // to the output file, and the run ends without any network request.
                    if (downloadedLines != null && downloadedLines.Length > 0)
                    {
                        Logging.LogInfo(ClassName, "Main", "Found cached file: " + cachedFilePath);
                        File.WriteAllLines(outFilePath, downloadedLines.ToArray(), Encoding.UTF8);
                        foreach (var line in downloadedLines)
                        {
                            Logging.LogInfo(ClassName, "Main", "Cached URL: " + line);
                        }
                        return;
                    }

                    // GetString is called with a null proxy. A network or HTTP failure throws to
                    // the outer catch, which writes the ERROR output.
                    var html = Program.GetString(string.Format(format, HttpUtility.UrlEncode(query)), null);
                    var doc = new HtmlDocument();
                    doc.LoadHtml(html);

                    // This is a substring match on the class attribute, so any class value
                    // containing rg_meta qualifies. The text of each such div is parsed as one
                    // JSON object.
                    var divs = doc.DocumentNode.Descendants("div").Where(d =>
                            d.Attributes.Contains("class")
                            && d.Attributes["class"].Value.Contains("rg_meta")
                            ).ToArray();

                    foreach (var div in divs)
                    {
                        // Malformed JSON makes Deserialize throw, which sends the whole run into
                        // the ERROR branch rather than skipping the div.
                        var metaData = JsonSerializer.Deserialize<Metadata>(div.InnerText);
                        // A result is kept only when oh and ow are both at least 300, lowercased
                        // ity is jpg, jpeg or png, and ou is non-empty. For example, oh 640, ow
                        // 480 and ity "JPG" pass, while ow 250 or ity "gif" is dropped.
                        if (metaData != null && metaData.oh >= 300 && metaData.ow >= 300)
                        {
                            var imageType = metaData.ity != null ? metaData.ity.ToLower() : "";
                            if (imageType == "jpg" || imageType == "jpeg" || imageType == "png")
                            {
                                if (!string.IsNullOrEmpty(metaData.ou))
                                    urls.Add(metaData.ou);
                            }
                        }
                    }

                    // A fresh GUID tags the log lines of this pass so they can be grouped.
                    var reqId = Guid.NewGuid();
                    Logging.LogInfo(ClassName, "Main", string.Format("{0} - Found {1} urls for query: {2}", reqId, urls.Count, query));

                    // The cache is written only when URLs were found, so a query with no results
                    // is searched again on the next run. A failed cache write is ignored, since
                    // the output file is already written.
                    if (urls.Count > 0)
                    {
                        var urlArr = urls.ToArray();
                        File.WriteAllLines(outFilePath, urlArr, Encoding.UTF8);

                        Logging.LogInfo(ClassName, "Main", reqId.ToString() + " - Saving cached file: " + cachedFilePath);
                        foreach (var url in urls)
                        {
                            Logging.LogInfo(ClassName, "Main", reqId.ToString() + " - Found URL: " + url);
                        }

                        try { System.IO.File.WriteAllLines(cachedFilePath, urlArr, Encoding.UTF8); }
                        catch { }
                        return;
                    }

                    if (string.IsNullOrEmpty(songName))
                        break;
                    else
                    {
                        Logging.LogInfo(ClassName, "Main", "TRYING WITHOUT SONG TITLE");
                        songName = "";
                    }
                }
                // An empty output file tells the reader that no URLs were found.
                File.WriteAllLines(outFilePath, new string[] { }, Encoding.UTF8);
			}
			catch (Exception ex)
			{
				Logging.LogError(ex.Message, ex);
				// Error output is two lines, the word ERROR and the exception message. If this
				// write itself fails, the exception escapes Main.
				File.WriteAllLines(outFilePath, new string[] { "ERROR", ex.Message }, Encoding.UTF8);
			}
		}

		/// <summary>
		/// Reads the whole response into memory and decodes it as UTF-8 regardless of any charset
		/// the server declares. A null proxy leaves the request's default proxy in place.
		/// </summary>
		public static string GetString(string url, IWebProxy proxy)
		{
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
			if (proxy != null)
				req.Proxy = proxy;
			req.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
			req.KeepAlive = false;
			req.Headers.Add("Pragma", "no-cache");
			req.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
			req.Headers.Add("Accept-Charset", "ISO-8859-1,utf-8;q=0.7,*;q=0.3");
			req.Headers.Add("Accept-Language", "en-US,en;q=0.8,ru;q=0.6");
			req.Headers.Add("dnt", "1");
			req.UserAgent = "Mozilla/5.0 (Windows NT 10.0; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/49.0.2623.87 Safari/537.36";
			req.ContentType = "text/html; charset=utf-8";
			// GetResponse throws WebException for error status codes, so a failed fetch never
			// returns partial text.
			using (WebResponse rsp = req.GetResponse())
			using (MemoryStream stream = new MemoryStream())
			{
				rsp.GetResponseStream().CopyTo(stream);
				var data = stream.ToArray();
				return Encoding.UTF8.GetString(data);
			}
		}

		/// <summary>
		/// Same fetch as GetString but returns the raw bytes and sets no custom headers or cache
		/// policy.
		/// </summary>
		public static byte[] GetBytes(string url, IWebProxy proxy)
		{
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
			if (proxy != null)
				req.Proxy = proxy;
			using (WebResponse rsp = req.GetResponse())
			using (MemoryStream stream = new MemoryStream())
			{
				rsp.GetResponseStream().CopyTo(stream);
				var data = stream.ToArray();
				return data;
			}
		}
	}
}
