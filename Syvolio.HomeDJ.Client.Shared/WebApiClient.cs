/*
 * Wraps REST API clients resolved from the Unity container and performs HTTP uploads of artwork,
 * zip archives and arbitrary files. WebApiClient resolves its channel once, then applies a timeout
 * and the shared proxy when the channel is a RestSharp client. Each UploadHelper upload builds a
 * FileUploadHeader, serializes it to JSON, encrypts it to base64, URL-encodes it and sends it in
 * an AUTH header, with the payload as the request body. The nested WebClient subclasses raise the
 * request timeout to 20 minutes and turn off automatic redirects.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using Enterprise;
using Enterprise.Diagnostics;
using Enterprise.Net;
using Microsoft.Practices.Unity;
using Newtonsoft.Json;
using RestSharp;
using Syvolio.Privelix.Client.Interfaces;
using Syvolio.Privelix.RestClients;
using Syvolio.HomeDJ.Client.UnEncrypted;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.ServiceModel.FileUploadContracts;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Syvolio.HomeDJ.Client.Shared
{
    public class WebApiClient<TChannel> : IDisposable where TChannel:class
    {
        /// <summary>
        /// Defaults to one minute; Api converts it to whole milliseconds, so one minute becomes
        /// 60000.
        /// </summary>
        TimeSpan _timeout;

        public WebApiClient()
        {
            _timeout = new TimeSpan(0, 1, 0);
        }

        public WebApiClient(TimeSpan timeout)
        {
            _timeout = timeout;
        }

        /// <summary>
        /// Owns no resources to release; it exists so callers can scope the client with using.
        /// </summary>
        public void Dispose()
        {            
        }

        TChannel _channel;

        /// <summary>
        /// Resolved from the container on first access and cached, so timeout and proxy are applied
        /// only to that first instance.
        /// </summary>
        public  TChannel Api
        {
            get
            {
                if(_channel == null)
                {
                    var container = Syvolio.Privelix.RestClients.UnityContainer.Current;
                    _channel = container.Resolve<TChannel>();
                    var restClient = _channel as RestSharp.RestClient;
                    if (restClient != null)
                    {
                        restClient.Timeout = (int)_timeout.TotalMilliseconds;
                        restClient.Proxy = global::Enterprise.Net.Proxy.Instance;
                    }
                }

                return _channel;
            }
        }
    }


    public static class UploadHelper
    {
        /// <summary>
        /// Returns at once when artwork upload is disabled in ClientSettings; otherwise the check
        /// and upload run on a background task, and the caller is never told the outcome.
        /// </summary>
        public static void UploadNewArtwork(string token, string artistName, string albumName, string songTitle, byte[] artworkData, string artSource)
        {
            if (!global::Syvolio.HomeDJ.Client.Shared.ClientSettings.Current.EnableArtworkUpload) return;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var exists = true;
                        
                            
                    // Data of 1000 bytes or less, or null, is skipped without contacting the
                    // server.
                    if (artworkData != null && artworkData.Length > 1000)
                    {
                        using (var api = new global::Syvolio.HomeDJ.Client.Shared.WebApiClient<global::Syvolio.Privelix.Client.Interfaces.IUtilsController>())
                        {
                            // The server is asked by base64 hash plus track names whether it
                            // already has this artwork, and the upload runs only when it does not.
                            var hash = Convert.ToBase64String(Hash.ComputeHash(artworkData));
                            exists = api.Api.IsCreativeExists(token, hash, artistName, albumName, songTitle, artSource);
                        }
                                
                        Logging.LogInfo($"Creative for {artistName} - {albumName} - {songTitle} Found? {exists}");
                        if (!exists)
                        {
                            UploadHelper.UploadArtwork(token, Guid.NewGuid(), artistName, albumName, songTitle, artworkData, string.Empty, artSource);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged inside the task because nothing observes the task's
                    // result.
                    Logging.LogError(ex.Message, ex);
                }
            });
        }

        /// <summary>
        /// Returns the server reply with double quotes stripped, so a body of "\"ok\"" becomes ok,
        /// or returns "ERROR" on any failure instead of throwing.
        /// </summary>
        public static string UploadArtwork(string token, Guid fileId, string artistName, string albumName, string songTitle, byte[] artworkData, string errorMsg, string artSource)
        {
            var startTime = DateTime.Now;
            try
            {
                string url = "http://" + RequestUrls.R("api.streaming.example") + "/client/upload/artwork";
                using (var webClient = new MyWebClient())
                {
                    if (Proxy.UseDefaultWebProxy)
                    {
                        webClient.Proxy = Proxy.Instance;
                        Logging.LogInfo("UploadArtwork via proxy: " + Proxy.ProxyUri.ToString());
                    }
                    else
                        Logging.LogInfo("UploadArtwork working without proxy");

                    var info = new FileUploadHeader();
                    info.Timestamp = DateTime.UtcNow;
                    // The token is encrypted on its own and then again as part of the whole header
                    // below.
                    info.UserOrToken = new Crypto(Class1.SecStream).EncryptToBase64(token);
                    info.AuthToken = Guid.NewGuid().ToString();
                    info.Values.Add("FILE_ID", fileId.ToString());
                    // Optional values are added only when they have content, so the server sees no
                    // key at all for a missing name.
                    if (!string.IsNullOrEmpty(errorMsg))
                    {
                        Logging.LogInfo("Sending header ERROR_MSG:" + errorMsg);
                        info.Values.Add("ERROR_MSG", errorMsg);
                    }
                    if (!string.IsNullOrEmpty(artistName))
                    {
                        Logging.LogInfo("Sending header ARTIST_NAME:" + artistName);
                        info.Values.Add("ARTIST_NAME", artistName);
                    }
                    if (!string.IsNullOrEmpty(albumName))
                    {
                        Logging.LogInfo("Sending header ALBUM_NAME:" + albumName);
                        info.Values.Add("ALBUM_NAME", albumName);
                    }
                    if (!string.IsNullOrEmpty(songTitle))
                    {
                        Logging.LogInfo("Sending header SONG_TITLE:" + songTitle);
                        info.Values.Add("SONG_TITLE", songTitle);
                    }
                    if (!string.IsNullOrWhiteSpace(artSource))
                    {
                        Logging.LogInfo("Sending header ART_SOURCE:" + artSource);
                        info.Values.Add("ART_SOURCE", artSource);
                    }

                    string auth = HttpUtility.UrlEncode( new Crypto(Class1.SecStream).EncryptToBase64(JsonConvert.SerializeObject(info)));
                        
                        

                    webClient.Headers.Add("AUTH", auth);


                    // The artwork bytes are posted as the raw body, not as a multipart form.
                    byte[] response = webClient.UploadData(url, "POST", artworkData);


                    return Encoding.UTF8.GetString(response).Replace("\"", "");

                }
            }
            catch (Exception ex)
            {
                Logging.LogError("Failed to upload artwork. Error: " + ex.Message, ex);
                return "ERROR";
            }
            finally
            {
                // The timing event is sent whether the upload succeeded or failed.
                GA.SendEvent("UploadArtwork", "WebApi", (int)DateTime.Now.Subtract(startTime).TotalMilliseconds);
            }
            
        }
        /// <summary>
        /// Unlike UploadArtwork, failures are logged and rethrown; the logged size stays 0 when the
        /// failure happens before the file is measured.
        /// </summary>
        public static string UploadZip(string userName, string filePath, TcpFileUploadTypes type, bool postProcess)
        {
            string url = "http://" + RequestUrls.R("api.streaming.example") + "/client/upload/zip";
            long fileSize = 0;
            try
            {
                var info = new FileUploadHeader();
                info.Timestamp = DateTime.UtcNow;
                info.UserOrToken = new Crypto(Class1.SecStream).EncryptToBase64(userName);
                info.AuthToken = Guid.NewGuid().ToString();                
                info.Values.Add("POST_PROCESS", postProcess.ToString());
                // Stringitify throws for unmapped types before any request is made.
                info.Values.Add("UPLOAD_TYPE", type.Stringitify());
                info.Values.Add("FILE_PATH", filePath);
                // Throws FileNotFoundException when the file does not exist, which lands in the
                // catch below.
                fileSize = new FileInfo(filePath).Length;
                info.Values.Add("FILE_SIZE", fileSize.ToString());

                using (var webClient = new MyWebClient())
                {
                    if (Proxy.UseDefaultWebProxy)
                    {
                        webClient.Proxy = Proxy.Instance;
                        Logging.LogInfo("UploadZip via proxy: " + Proxy.ProxyUri.ToString());
                        // Added before the header is encrypted, so the server learns which proxy
                        // was used.
                        info.Values.Add("PROXY", Proxy.ProxyUri.ToString());
                    }
                    else
                        Logging.LogInfo("UploadZip working without proxy");

                    // The header is built only after the proxy check so it can include the PROXY
                    // value.
                    string auth = HttpUtility.UrlEncode(new Crypto(Class1.SecStream).EncryptToBase64(JsonConvert.SerializeObject(info)));
                        
                   


                    webClient.Headers.Add("AUTH", auth);

                    byte[] response = webClient.UploadFile(url,"POST", filePath);


                    return Encoding.UTF8.GetString(response).Replace("\"", "");
                    
                                
                }
            }
            catch (Exception ex)
            {
                Logging.LogError("Failed to upload file [" + filePath + "] to: " + url + ". File Size: " + fileSize.ToString() + " Error: " + ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the locally generated upload id, which is also sent as AuthToken, so the caller
        /// can match the upload to this id; the server's reply is read but not used, and exceptions
        /// propagate.
        /// </summary>
        public static Guid UploadFile(string token, string filePath)
        {
            using (var localFile = new LocalSource(filePath))
            {

                string url = "http://" + RequestUrls.R("api.streaming.example") + "/client/upload/f";
                Guid uploadId = Guid.NewGuid();
                long fileSize = 0;

                var info = new FileUploadHeader();
                info.Timestamp = DateTime.UtcNow;
                // The token is sent as given here, whereas the other uploads encrypt the user or
                // token field.
                info.UserOrToken = token;
                info.AuthToken = uploadId.ToString();                
                info.Values.Add("FILE_PATH", filePath);
                // The size is taken from localFile.Path, which is also the file posted below,
                // while FILE_PATH reports the path the caller passed in.
                fileSize = new FileInfo(localFile.Path).Length;
                info.Values.Add("FILE_SIZE", fileSize.ToString());

                using (var webClient = new MyWebClient())
                {
                    if (Proxy.UseDefaultWebProxy)
                    {
                        webClient.Proxy = Proxy.Instance;
                        info.Values.Add("PROXY", Proxy.ProxyUri.ToString());
                    }

                    string auth = HttpUtility.UrlEncode(new Crypto(Class1.SecStream).EncryptToBase64(JsonConvert.SerializeObject(info)));

                    webClient.Headers.Add("AUTH", auth);

                    byte[] response = webClient.UploadFile(url,"POST", localFile.Path);

                    var rev = Encoding.UTF8.GetString(response);
                    return uploadId;
                }
            }
        }

        /// <summary>
        /// Streams a fixed local file to a local test endpoint in 100000-byte chunks, flushing
        /// after each write; returns "" when the file is absent.
        /// </summary>
        public static string TestUploadFile()
        {
            var filePath = @"D:\UserData\TestUpload\I\2.mp3";
            if (System.IO.File.Exists(filePath))
            {
                string url = "http://localhost/Syvolio.Privelix.WebApi.Client/upload/filetest";
                using (var webClient = new MyWebStreamClient())
                {
                    using (var source = System.IO.File.OpenRead(filePath))
                    {
                    var buffer = new byte[100000];
                    using (var dest = webClient.OpenWrite(new Uri(url), "POST"))
                    {
                    int bytesRead = source.Read(buffer, 0, buffer.Length);
                    while (bytesRead > 0)
                    {
                        dest.Write(buffer, 0, bytesRead);
                        dest.Flush();
                        bytesRead = source.Read(buffer, 0, buffer.Length);
                    }
                    dest.Close();
                    }
                    }
                                
                    return "sdf";
                }
            }
            return "";
        }

        class MyWebClient : WebClient
        {
            protected override WebRequest GetWebRequest(Uri uri)
            {
                WebRequest w = base.GetWebRequest(uri);
                // 1200000 ms is 20 minutes, long enough for large uploads.
                w.Timeout = 1200000;
                var request = w as HttpWebRequest;
                if (request != null)
                {
                    // Turning off write buffering streams the body instead of holding the whole
                    // file in memory, and redirects are not followed.
                    request.AllowWriteStreamBuffering = false;
                    request.AllowAutoRedirect = false;
                }

                return w;
            }
        }

        class MyWebStreamClient : WebClient
        {
            protected override WebRequest GetWebRequest(Uri uri)
            {
                WebRequest w = base.GetWebRequest(uri);
                w.Timeout = 1200000;
                var request = w as HttpWebRequest;
                if (request != null)
                {
                    // Sets a fixed multipart boundary and keeps write buffering on, since
                    // OpenWrite writes raw chunks without a known length.
                    request.ContentType = "multipart/form-data; boundary=---------------------8d991b7f65cc3fc";
                    request.AllowWriteStreamBuffering = true;
                    request.AllowAutoRedirect = false;
                }
                return w;
            }
        }
    }
}
