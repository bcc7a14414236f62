/*
 * Uploads files and song streams to a WCF streaming service over a streamed, MTOM-encoded HTTP
 * binding, and times each service call with GA.SendTiming. GetInstance first resolves the
 * streaming host, from settings or a web API, and then builds a client for the "streamer" app.
 * StreamSong and UploadFile, the overloads taking a path or stream, send a request tagged with a
 * fresh Guid. They then ask GetLastError for that Guid's fault code and turn a bad code into an
 * exception. The overloads taking a FileUploadRequest forward straight to the channel.
 */
using Enterprise;
using Enterprise.Diagnostics;
using Enterprise.Net;
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.Security.Cryptography;
using System.Xml;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.Interfaces;
using Syvolio.HomeDJ.ServiceModel.FileUploadContracts;
using Syvolio.Privelix.Client.Interfaces;
using Syvolio.Privelix.RestClients;


namespace Syvolio.HomeDJ.Client.Shared
{
    public class FileUploadClient : ServiceClient2<IFileStreamingService>, IFileStreamingService
    {

        public static FileUploadClient GetInstance()
        {
            // The return value is ignored; the call is made so the host is resolved and cached
            // before the client is built.
            EnsureStreamingHost();

            var serviceClient = new FileUploadClient();

            return serviceClient;
        }

        FileUploadClient() : base(GetBinding(), "streamer", "FileStreamingService.svc")
            {}

        protected FileUploadClient(string app) : base(GetBinding(), app, "FileStreamingService.svc")
            {}

        /// <summary>
        /// Builds a new binding for each client, with five-minute open and close timeouts and
        /// three-hour send and receive timeouts to allow long uploads. ProxyUtility.Init runs
        /// before Proxy.UseDefaultWebProxy is read.
        /// </summary>
        static BasicHttpBinding GetBinding()
        {
            ProxyUtility.Init();

            var bnd = new BasicHttpBinding();
            bnd.AllowCookies = false;
            bnd.CloseTimeout = new TimeSpan(0, 5, 0);
            bnd.OpenTimeout = new TimeSpan(0, 5, 0);
            bnd.ReceiveTimeout = new TimeSpan(3, 0, 0);
            bnd.SendTimeout = new TimeSpan(3, 0, 0);
            bnd.BypassProxyOnLocal = false;

            bnd.MaxBufferSize = 65535;
            bnd.MaxBufferPoolSize = Int32.MaxValue;
            bnd.MaxReceivedMessageSize = 9992147483647L;
            bnd.MessageEncoding = WSMessageEncoding.Mtom;
            bnd.UseDefaultWebProxy = Proxy.UseDefaultWebProxy;

            // Streamed transfer means the file body is not buffered whole in memory. The reader
            // quotas are raised to Int32.MaxValue except MaxBytesPerRead.
            bnd.TransferMode = TransferMode.Streamed;
            bnd.ReaderQuotas = new XmlDictionaryReaderQuotas();
            bnd.ReaderQuotas.MaxDepth = Int32.MaxValue;
            bnd.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
            bnd.ReaderQuotas.MaxArrayLength = Int32.MaxValue;
            bnd.ReaderQuotas.MaxBytesPerRead = 65535;
            bnd.ReaderQuotas.MaxNameTableCharCount = Int32.MaxValue;

            return bnd;
            }

        /// <summary>
        /// Reports its outcome through exceptions: fault code 410 becomes
        /// OperationCanceledException, any other non-zero code becomes FileUploadException, and 0
        /// returns normally. The stream is not disposed here, so the caller still owns it.
        /// </summary>
        public void StreamSong(string fileInfoEnc, Stream stream)
        {
            var sw = DateTime.Now;
            FileUploadResponse response = null;
            try
            {
                // The Guid links this upload to the later GetLastError lookup, which is how the
                // server's result comes back, since the channel call returns nothing.
                var requestId = Guid.NewGuid();
                var request = new FileUploadRequest
                {
                    RequestId = requestId,
                    FileInfo = fileInfoEnc,
                    FileByteStream = stream
                };
                HSrvClient.LogUploadMessage("FileUploadClient.StreamSong", "", "", "", "Streaming");

                AsInterface.StreamSong(request);
                response = AsInterface.GetLastError(requestId);
                HSrvClient.LogUploadMessage("FileUploadClient.StreamSong", "", "", "", $"Response Code: {response.FaultCode}");
            }
            catch (OperationCanceledException)
            {
                // Cancellation propagates unchanged and skips the fault-code checks below.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure is logged and mapped to code -3, which then surfaces as a
                // FileUploadException.
                HSrvClient.LogUploadMessage("FileUploadClient.StreamSong", "", "", "", ex.Message, ex.StackTrace);
                Logging.LogError(ex.Message,ex);
                response = new FileUploadResponse { FaultCode = -3 };
            }
            finally
            {
                // Sent in finally so that cancelled and failed calls are timed too; sw is a
                // DateTime, so this is wall-clock milliseconds truncated to int.
                var dura = (int)DateTime.Now.Subtract(sw).TotalMilliseconds;
                GA.SendTiming("FileStreamingService.svc", "StreamSong", dura);
            }

            if (response.FaultCode == 410)
            {
                throw new OperationCanceledException();
            }
                    
            if (response.FaultCode != 0)
            {
                throw new FileUploadException(string.Format("StreamSong failed with code: {0}", response.FaultCode));
            }
           
        }

        /// <summary>
        /// Unlike StreamSong, code 409 counts as success along with 0, and cancellation gets no
        /// special path. Any exception, including a missing file at File.OpenRead, is logged as
        /// code -3 and then thrown as FileUploadException.
        /// </summary>
        public void UploadFile(string fileInfoEnc, string filePath)
        {
            FileUploadResponse response = null;
            var sw = DateTime.Now;
            try
            {
                var requestId = Guid.NewGuid();
                var request = new FileUploadRequest
                {
                    RequestId = requestId,
                    FileInfo = fileInfoEnc
                };
                // The file is closed as soon as the upload call returns, before GetLastError is
                // asked for the result.
                using (var stream = File.OpenRead(filePath))
                {
                    request.FileByteStream = stream;
                    AsInterface.UploadFile(request);
                }
                response = AsInterface.GetLastError(requestId);
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message, ex);
                response = new FileUploadResponse { FaultCode = -3 };
            }
            finally
            {
                var dura = (int)DateTime.Now.Subtract(sw).TotalMilliseconds;
                GA.SendEvent("UploadFile", "WCF", dura);
                GA.SendTiming("FileStreamingService.svc", "UploadFile", dura);
            }

            if (response.FaultCode != 0 && response.FaultCode != 409)
            {
                throw new FileUploadException(string.Format("FileUpload failed with code: {0}", response.FaultCode));
            }

        }

        /// <summary>
        /// Forwards one call and records its timing; exceptions pass through to the caller.
        /// </summary>
        public void StreamSong(FileUploadRequest request)
        {
            var sw = DateTime.Now;

            try
            {
                Channel.StreamSong(request);
            }
            finally
            {
                var dura = (int)DateTime.Now.Subtract(sw).TotalMilliseconds;
                GA.SendTiming("FileStreamingService.svc", "StreamSong", dura);
            }
        }
        public void UploadFile(FileUploadRequest request)
        {
            var sw = DateTime.Now;
            try
            {
                Channel.UploadFile(request);
            }
            finally
            {
                var dura = (int)DateTime.Now.Subtract(sw).TotalMilliseconds;
                GA.SendTiming("FileStreamingService.svc", "UploadFile", dura);
            }
        }

        /// <summary>
        /// Unlike the other channel calls, failures here do not throw; they are logged and returned
        /// as a response with fault code -2.
        /// </summary>
        public FileUploadResponse GetLastError(Guid requestId)
        {
            var sw = DateTime.Now;
            try
            {
                return Channel.GetLastError(requestId);
            }
            catch(Exception ex)
            {
                Logging.LogError(ex.Message, ex);
                return new FileUploadResponse { FaultCode = -2 };
            }
            finally
            {
                var dura = (int)DateTime.Now.Subtract(sw).TotalMilliseconds;
                GA.SendTiming("FileStreamingService.svc", "GetLastError", dura);
            }
        }

        public void Test(FileUploadRequest request)
        {
            var sw = DateTime.Now;
            try
            {
                Channel.Test(request);
            }
            finally
            {
                var dura = (int)DateTime.Now.Subtract(sw).TotalMilliseconds;
                GA.SendTiming("FileStreamingService.svc", "Test", dura);
            }
        }

        public long GetLength(Guid requestId)
        {
            var sw = DateTime.Now;
            try
            {
                return Channel.GetLength(requestId);
            }
            finally
            {
                var dura = (int)DateTime.Now.Subtract(sw).TotalMilliseconds;
                GA.SendTiming("FileStreamingService.svc", "GetLength", dura);
            }
        }

        /// <summary>
        /// Sends the data through Test, then asks GetLength how many bytes the server recorded for
        /// requestId. Any failure yields -2, which can never match a real length.
        /// </summary>
        public long TestUpload(string fileInfoEnc, Guid requestId, Stream stream)
        {
            var sw = DateTime.Now;
            try
            {
                var request = new FileUploadRequest { RequestId = requestId, FileInfo = fileInfoEnc, FileByteStream = stream };

                AsInterface.Test(request);
                return AsInterface.GetLength(requestId);
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message, ex);
                return -2;
            }
            finally
            {
                var dura = (int)DateTime.Now.Subtract(sw).TotalMilliseconds;
                GA.SendTiming("FileStreamingService.svc", "TestUpload", dura);
            }
        }

        /// <summary>
        /// The comparison is case-sensitive: only the exact value "wcf" enables this path.
        /// </summary>
        public static bool IsEnabled
        {
            get { return StreamerSettings.UploadType == "wcf"; }
        }

        /// <summary>
        /// Returns false at once without a UserName. Otherwise it uploads 65535 random bytes with
        /// an encrypted header naming a "WCF_" plus Guid output file. It passes only if the server
        /// reports exactly 65535 bytes back.
        /// </summary>
        public static bool TestFileUpload()
        {
            if (string.IsNullOrEmpty(StreamerSettings.UserName)) return false;
            var data = new byte[65535];
            RandomNumberGenerator.Fill(data);
            int startPos = 0;

            var wcfRequestId = Guid.NewGuid();
            var length = data.LongLength;
         
            // Uses the private constructor directly, so unlike GetInstance it does not call
            // EnsureStreamingHost first.
            using (var wcfClient = new FileUploadClient())
            using (Stream dataStream = new MemoryStream(data, false))
            {
                var uploadHeader = new FileUploadRequestHeader
                {
                    Type = "TRACK",
                    ID = 0,
                    OutFile = "WCF_" + wcfRequestId,
                    StartPos = startPos,
                    Token = StreamerSettings.UserName
                };
                var num = wcfClient.TestUpload(uploadHeader.Encrypt(), wcfRequestId, dataStream);

                Logging.LogInfo($"WCF Test request length: {num}");
                return (num == length);
            }
            
        }


        public void UploadArtwork(FileUploadRequest request)
        {
            var sw = DateTime.Now;

            try
            {
                Channel.UploadArtwork(request);
            }
            finally
            {
                var dura = (int)DateTime.Now.Subtract(sw).TotalMilliseconds;
                GA.SendTiming("FileStreamingService.svc", "UploadArtwork", dura);
            }
        }

        public static string EnsureStreamingHost()
        {
            try
            {
                var res = StreamerSettings.StreamingIP;
                if (!string.IsNullOrWhiteSpace(res))
                {
                    _host = "http://" + res + "/";
                    return _host;
                }

                using (var serviceClient = new WebApiClient<IUtilsController>())
                {
                    res = serviceClient.Api.GetStreamingIP();
                    if (!string.IsNullOrWhiteSpace(res))
                    {
                        _host = "http://" + res + "/";
                        System.Console.WriteLine("STREAMING HOST: " + _host);
                        StreamerSettings.StreamingIP = res;
                        return _host;
                    }
                }
            }
            catch(Exception ex)
            {
                Logging.LogError("Failed to get streaming host. " + ex.Message, ex);
            }
            return string.Empty;
        }
    }
}
