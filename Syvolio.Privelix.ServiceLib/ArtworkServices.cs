/*
 * Finds album cover art by querying an image search service and returning the first image download
 * that succeeds. GetArtwork cleans the album and artist into a word list, then calls GetImageUrls
 * with fewer words each round until a download succeeds or one word is left. GetImageUrls returns
 * an empty array on any failure, so search errors only move the loop on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;
using Enterprise;
using Enterprise.Diagnostics;
using Enterprise.Net;
using Syvolio.HomeDJ.Client.Shared;
using Syvolio.HomeDJ.ServiceModel;
using Track = Syvolio.HomeDJ.ServiceModel.Track;

namespace Syvolio.Privelix.ServiceLib
{
	public static class ArtworkServices
	{
		private static string[] GetImageUrls(string searchString)
		{
			try
			{
				string result = null;
				string searchUrl =
					"http://ajax.googleapis.com/ajax/services/search/images?v=1.0&q=album%20cover%20{0}&key=YOUR_API_KEY&rsz=8&safe=active&imgsz=large";
				searchUrl = string.Format(searchUrl, HttpUtility.UrlEncode(searchString));

				// Only the part of the URL before the key parameter is logged, so the key and any
				// later parameters stay out of the log.
				Logging.LogInfo(ClassName, "GetImageUrls", "Artwork Search URL: " + searchUrl.Split(new[] { "&key=" }, StringSplitOptions.None)[0]);
				using (WebResponse response = WebRequest.Create(searchUrl).GetResponse())
				{
					using (var reader = new StreamReader(response.GetResponseStream()))
					{
						result = reader.ReadToEnd();
					}

					var imageSearchResult = JsonSerializer.Deserialize<GoogleSearchResult>(result);

					// A non-200 status with details becomes an exception, and the catch below
					// turns it into an empty result.
					if (imageSearchResult.responseStatus != 200 && !string.IsNullOrEmpty(imageSearchResult.responseDetails))
					{
						throw new Exception(imageSearchResult.responseDetails);
					}

					var imageUrls = new string[0];

					if (imageSearchResult.responseData.results.Length > 0)
					{
						// Keeps images at least 300 pixels on both sides or exactly square, so
						// 200x200 is kept and 400x250 is dropped.
						imageUrls =
							imageSearchResult.responseData.results.Where(m => (m.height >= 300 && m.width >= 300) || (m.height == m.width))
								.Select(m => m.url)
								.ToArray();

						// If there were no 300x300 images that matched the criteria, return them all anyway
						if (imageUrls.Length == 0)
						{
							imageUrls = imageSearchResult.responseData.results.Select(m => m.url)
								.ToArray();
						}
					}

					return imageUrls;
				}
			}
			catch (Exception e)
			{
				// Any failure, including a response with no responseData, gives an empty array
				// instead of an exception.
				Logging.LogWarn(e.Message);
				return new string[0];
			}
		}

		public static Stream GetArtwork(string artist, string album)
		{
			if (album == "Uncategorized Album")
			{
				return null;
			}

			if (null == album) album = "";

            album = Track.GetAlbumName(album);

			string orginalAlbumName = album;

			string searchString = "";

			// Remove (extra album info)
			if (album.IndexOf("(") > 0)
			{
				album = album.Substring(0, album.IndexOf("(")).Trim();
			}

			// Only match album and artist terms that start with a LETTER or NUMBER
			searchString = string.Format("{0} {1}", album, artist).Replace("_", " ");

			Logging.LogInfo(ClassName, "GetArtwork", "Original Search String: " + searchString);

			string[] words = searchString.Split(' ');

			string strSearchString = string.Empty;
			foreach (string word in words)
			{
				if (word.Length > 0)
				{
					if (Char.IsLetterOrDigit(word, 0))
					{
						strSearchString += word + " ";
					}
				}
			}

			searchString = strSearchString;

			Logging.LogInfo(ClassName, "GetArtwork", "Search String #1: " + searchString);

            // searchString ends with a space, so the split leaves an empty last entry, and album
            // words come before artist words.
            var wordList = new List<string>(searchString.Split(' '));

            var imageUrls = new string[0];

			while (wordList.Count > 2)
			{
                searchString = string.Empty;
				foreach (string word in wordList)
				{
					searchString = searchString + word + " ";
				}

				// Removing the second-to-last entry drops the last real word, so artist words go
				// first: for "Blue Sky" by "Echo" the searches are "Blue Sky Echo" then "Blue
				// Sky", and a single word is never searched.
				wordList.RemoveAt(wordList.Count - 2);

				Console.WriteLine(">>>>>>>>>>>>>>>>>>>Search String:\n" + searchString + "\n>>>>>>>>>>>>>>>>>");

				imageUrls = GetImageUrls(searchString);

				if (imageUrls.Length > 0)
				{
					Thread.Sleep(500);

					foreach (string url in imageUrls)
					{
						try
						{
							ProxyUtility.Init();

							Logging.LogInfo(ClassName, "GetArtwork", "IMAGE URL: " + url);
							var request = WebRequest.Create(url) as HttpWebRequest;

							request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; .NET CLR 1.0.3705)";
							request.Accept = "*/*";
							request.Proxy = Proxy.Instance;

							// The open response stream goes to the caller, who must dispose it. A
							// null stream reaches the break and the while loop retries with one
							// word fewer.
							var outStream = request.GetResponse().GetResponseStream();

							if (null != outStream)
							{
								Logging.LogInfo(
									ClassName,
									"GetArtwork",
									string.Format(
										"Found artwork for Artist: {0}  Album:{1}\nUrl: {2}", artist, orginalAlbumName, url));
								return outStream;
							}
						}
						catch (Exception ex)
						{
							Console.WriteLine(ex.Message);
							// A failed download moves on to the next URL from the same search.
							continue;
						}

						break;
					}
				}
			}

			return null;
		}

        static string ClassName = "ArtworkServices";
	}
}    
