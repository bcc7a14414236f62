/*
 * Receives commands from the relay service, decodes each request payload by command name and runs
 * the matching local service call inside `e.Invoke`. The lambda's return value is the command's
 * result. Artwork commands do not return image bytes in that result; they push them separately
 * through `FileUploadClient`, along with an encrypted JSON copy of the request. StreamFile
 * commands return a `StreamFileInfo` right away. They then start a background thread that sends
 * the track to the streamer by WCF, raw TCP or HTTP chunks, chosen by
 * `StreamerSettings.UploadType`. The nested `UploadLocker` keeps a static list, shared by all
 * threads and keyed by token plus hashed file name. It stops two uploads of the same file from
 * running together, lets a repeated StreamFile request return the in-progress info, and lets
 * StopConversion raise a cancel flag that the TCP send loop checks between buffers.
 */
using Enterprise;
using Enterprise.Diagnostics;
using Enterprise.Net;
using System.Diagnostics;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using RelayContracts = Syvolio.HomeDJ.ServiceModel.RelayContracts;
using FileUploadContracts = Syvolio.HomeDJ.ServiceModel.FileUploadContracts;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.Client.UnEncrypted;
using Syvolio.HomeDJ.Client.Shared;
using Syvolio.HomeDJ.Client.Shared.Extensions;
using Syvolio.HomeDJ.ServiceModel.RelayContracts;
using System.Net.Http;
using Syvolio.HomeDJ.Configuration;
using System.Net;
using Syvolio.Privelix.Client.Interfaces;
using Syvolio.Privelix.Client.Interfaces.Models;
using Syvolio.HomeDJ.Interfaces;
using Syvolio.HomeDJ.Extensions;

namespace Syvolio.Privelix.ServiceLib.Relay
{
    /// <summary>
    /// Client connection to the Realy service. Handles commands and invokes the local service to read and stream files.
    /// </summary>
    public class RelayProcessor : RelayClient
    {
        /// <summary>
        /// Used as the source tag in the `Logging.LogInfo` calls throughout the class.
        /// </summary>
        private static String ClassName = "RelayProcessor";

        /// <summary>
        /// Returns the fixed transport name "tcp"; being virtual, a derived class can report
        /// another name.
        /// </summary>
        public virtual string AnalyticsTransport
        {
            get
            {
                return "tcp";
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayProcessor" /> class.
        /// </summary> 
        /// <param name="userName">User name</param>
        /// <param name="password">User password</param>
        public RelayProcessor(string userName, string password)
            : base(userName, password)
        {
        }

        /// <summary>
        /// Processes the command.
        /// </summary>
        /// <param name="e">The <see cref="RelayCommandEventArgs"/> instance containing the event data.</param>
        /// <exception cref="System.NotImplementedException"></exception>
        /// <exception cref="System.Exception"></exception>
        protected override void OnCommand(RelayCommandEventArgs e)
        {
            // Captured before `base.OnCommand` runs, so the time logged in the finally block
            // covers both the base call and the command dispatch.
            DateTime start = DateTime.Now;
            // Starts as an empty string so the finally block always has a value to log; it is set
            // inside the try block before the switch.
            var commandName = "";

            //run the method
            base.OnCommand(e);

            // Banner written to the console for every command, before the name is checked against
            // the known commands.
            Console.WriteLine("********************************************************");
            Console.WriteLine(string.Format("Relay command: {0}", e.Request.Command));
            Console.WriteLine("********************************************************");

            try
            {
                // Copied here so the timing log in the finally block names the command even when
                // the case throws.
                commandName = e.Request.Command;

                // Matching is by exact, case-sensitive string. A name with no case falls to the
                // default branch, which throws `NotImplementedException`; the catch below logs
                // that exception and rethrows it.
                switch (e.Request.Command)
                {
                    case "GetData":
                        {
                            // Only `Args`, `Method` and `Token` are copied into a fresh
                            // `GetDataRequest`, so any other field of the decoded request never
                            // reaches `MainService.GetData`.
                            var request = e.Request.Decode<GetDataRequest>();
                            // Each case passes `e.Invoke` a lambda whose return value becomes the
                            // command's result, and creates its own `MainService` inside that
                            // lambda.
                            e.Invoke(() =>
                            {
                                MainService service = new MainService();
                                return service.GetData(new GetDataRequest()
                                {
                                    Args = request.Args,
                                    Method = request.Method,
                                    Token = request.Token,
                                });
                            });
                            break;
                        }
                    case "GetPreview":
                        {
                            // The track id alone selects the preview to build.
                            GetPreviewRequest req = e.Request.Decode<GetPreviewRequest>();
                            e.Invoke(() =>
                            {
                                string previewFilePath = null;
                                // The second argument is passed as null, and the preview file path
                                // returned through the out parameter is discarded; only the return
                                // value is sent back.
                                return Converter.GetPreview(req.TrackId, null, out previewFilePath);
                            });
                            break;
                        }
                    case "ClearArtworkCache":
                        {
                            // `GenericRequest` is used here only for its `Token`, which is turned
                            // into its string form because the `MainService` methods take the
                            // token as a string.
                            GenericRequest req = e.Request.Decode<GenericRequest>();
                            e.Invoke(() =>
                            {
                                MainService service = new MainService();
                                return service.ClearArtworkCache(req.Token.ToString());
                            });
                            break;
                        }
                    case "RefreshLibrary":
                        {
                            GenericRequest req = e.Request.Decode<GenericRequest>();
                            e.Invoke(() =>
                            {
                                MainService service = new MainService();
                                return service.RefreshLibrary(req.Token.ToString());
                            });
                            break;
                        }
                    case "StopConversion":
                        {
                            // The request's `Token` and `FileName` are both needed by the cancel
                            // logic below.
                            StopConversionRequest req = e.Request.Decode<StopConversionRequest>();
                            e.Invoke(() =>
                            {
                                // The cancel work is defined as an action and run on its own
                                // thread, so the command replies with an empty string at once
                                // instead of waiting for the cancel and the converter kill.
                                Action<StopConversionRequest> action = (arg) =>
                                {
                                    try
                                    {
                                        Enterprise.Diagnostics.Logging.LogInfo(ClassName, "StopConversion", "Started for: " + arg.FileName);
                                        // Raises the cancel flag on the matching locker entry.
                                        // `FileName` is compared with each entry's
                                        // `GetHashedFileName()`, so it has to carry that same form
                                        // for a match to be found.
                                        UploadLocker.Cancel(arg.Token, arg.FileName);

                                        var trackId = 0L;

                                        // The same `FileName` string is also parsed as a numeric
                                        // track id for the converter. For example, "12345" kills
                                        // conversion 12345, while a non-numeric name only logs an
                                        // error. The locker cancel above runs in either case.
                                        if (long.TryParse(arg.FileName, out trackId))
                                        {
                                            ConverterLock.Kill(trackId);
                                        }
                                        else
                                        {
                                            Enterprise.Diagnostics.Logging.LogError("Invalid track id: " + arg.FileName);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Any failure in the cancel or kill is logged as a warning
                                        // and swallowed, so the worker thread ends normally.
                                        Logging.LogWarn(string.Format("Failed to stop conversion: {0}", ex.Message));
                                    }
                                    finally
                                    {
                                        // Logged in the finally block, so the end entry is written
                                        // whether the stop succeeded, failed or found nothing.
                                        Enterprise.Diagnostics.Logging.LogInfo(ClassName, "StopConversion", "Ended for: " + arg.FileName);
                                    }
                                };

                                // The request is handed in as the thread's argument, and the
                                // action reads everything from it through `arg`.
                                var thread = new MyThread<StopConversionRequest>("StopConversion", action);
                                thread.Start(req);
                                return string.Empty;
                            });
                            break;
                        }
                    case "StartLibraryScan":
                        {
                            GenericRequest req = e.Request.Decode<GenericRequest>();
                            e.Invoke(() =>
                            {
                                MainService service = new MainService();
                                // The scan is only started; nothing from the service is returned,
                                // and the reply is an empty string.
                                service.StartLibraryScan(req.Token.ToString());
                                return string.Empty;
                            });
                            break;
                        }
                    case "GetServerState":
                        {
                            GenericRequest req = e.Request.Decode<GenericRequest>();
                            e.Invoke(() =>
                            {
                                MainService service = new MainService();
                                return service.GetServerState(req.Token.ToString());
                            });
                            break;
                        }
                    case "ValidateToken":
                        {
                            GenericRequest req = e.Request.Decode<GenericRequest>();
                            e.Invoke(() =>
                            {
                                MainService service = new MainService();
                                return service.ValidateToken(req.Token.ToString());
                            });
                            break;
                        }
                    case "CheckConnection":
                        {
                            GenericRequest req = e.Request.Decode<GenericRequest>();
                            e.Invoke(() =>
                            {
                                MainService service = new MainService();
                                return service.CheckConnection(req.Token.ToString());
                            });
                            break;
                        }
                    case "CheckVersion":
                        {
                            GenericRequest req = e.Request.Decode<GenericRequest>();
                            e.Invoke(() =>
                            {
                                MainService service = new MainService();
                                return service.CheckVersion(req.Token.ToString());
                            });
                            break;
                        }
                    case "CreateMix":
                        {
                            CreateMixRequest request = e.Request.Decode<CreateMixRequest>();
                            e.Invoke(() =>
                            {
                                MainService service = new MainService();

                                // The arguments are passed by position, so their order has to
                                // follow the parameter order of `MainService.CreateMix`.
                                return service.CreateMix(request.Token.ToString(),
                                                         request.Count,
                                                         request.Style,
                                                         request.Variety,
                                                         request.MixGenre,
                                                         request.Seeds,
                                                         request.RejectSize);

                            });
                            break;
                        }
                    case "GetArtwork":
                        {
                            // The artwork commands use `GetArtworkRequest2`; this case passes
                            // artist, album and thumb flag plus a fixed `true` to the service, and
                            // uses `Name` only in the console line.
                            GetArtworkRequest2 request = e.Request.Decode<GetArtworkRequest2>();
                            e.Invoke(()
                                => 
                                {
                                    MainService service = new MainService();
                                    Console.WriteLine($"Getting art for: {request.Artist} - {request.Album} - {request.Name}. Is Thumb? {request.Thumb}");
                                    // The returned stream is disposed when the block ends, after
                                    // its bytes have been copied out.
                                    using (Stream stream = service.GetArtwork(request.Token.ToString(), request.Artist, request.Album, request.Thumb, true))
                                    {
                                        using (MemoryStream memStream = new MemoryStream())
                                        {
                                            // Copying into a `MemoryStream` gives a buffer whose
                                            // `Length` can be tested and whose `Position` can be
                                            // rewound to 0 before the uploader reads it.
                                            stream.CopyTo(memStream);
                                            memStream.Position = 0;
                                            // When the service yields no bytes, nothing is
                                            // uploaded; the command result is an empty string in
                                            // both outcomes, because the image travels through the
                                            // upload client and not through the reply.
                                            if (memStream.Length > 0)
                                            {
                                                FileUploadContracts.FileUploadRequest upload = new FileUploadContracts.FileUploadRequest()
                                                {
                                                    FileByteStream = memStream,
                                                    FileInfo = new Crypto(Class1.SecStream).EncryptToBase64(JsonSerializer.Serialize(request))
                                                };
                                                // A `FileUploadClient` is obtained for this one
                                                // upload and disposed right after it.
                                                using (FileUploadClient uploader = FileUploadClient.GetInstance())
                                                {
                                                    Logging.LogInfo(ClassName, "OnCommand", "UPLOADING ARTWORK TO DEVICE");
                                                    uploader.UploadArtwork(upload);
                                                }
                                            }
                                        }
                                    }
                                    return string.Empty;
                                }
                            );
                            break;
                        }
                    case "GetArtwork2":
                        {
                            GetArtworkRequest2 request = e.Request.Decode<GetArtworkRequest2>();
                            e.Invoke(()
                                => 
                                {
                                    MainService service = new MainService();
                                    Console.WriteLine($"Getting art for: {request.Artist} - {request.Album} - {request.Name}. Is Thumb? {request.Thumb}");
                                    // The result of `GetArtwork2` is cast to `MemoryStream`, so
                                    // the service has to return that type here; `Name` is passed
                                    // to the service in this variant.
                                    using (MemoryStream stream = (MemoryStream)service.GetArtwork2(request.Token.ToString(), request.Artist, request.Album, request.Name, request.Thumb))
                                    {
                                        // An empty result returns before any buffer or upload
                                        // client is created.
                                        if (stream.Length == 0)
                                            return string.Empty;

                                        using (MemoryStream memStream = new MemoryStream())
                                        {
                                            // The bytes are copied into a second buffer and
                                            // rewound, the same way as in the `GetArtwork` case,
                                            // before the upload request is built around it.
                                            stream.CopyTo(memStream);
                                            memStream.Position = 0;

                                            FileUploadContracts.FileUploadRequest upload = new FileUploadContracts.FileUploadRequest()
                                            {
                                                FileByteStream = memStream,
                                                FileInfo = new Crypto(Class1.SecStream).EncryptToBase64(JsonSerializer.Serialize(request))
                                            };

                                            // As in `GetArtwork`, the upload client lives only for
                                            // this single artwork upload.
                                            using (FileUploadClient uploader = FileUploadClient.GetInstance())
                                            {
                                                Logging.LogInfo(ClassName, "OnCommand", "UPLOADING ARTWORK TO DEVICE");
                                                uploader.UploadArtwork(upload);
                                            }
                                        }
                                    }
                                    return string.Empty;
                                }
                            );
                            break;
                        }
                    // Both command names share one handler and decode the same
                    // `StreamFileRequest`.
                    case "StreamFile":
                    case "StreamFile2":
                        {
                            Logging.LogInfo(ClassName, "OnCommand", $"Start StreamFile...");
                            var request = e.Request.Decode<StreamFileRequest>();
                            e.Invoke(() =>
                            {
                                // Looks for an upload already registered for the same token and
                                // hashed file name. If one is found, its shared `StreamFileInfo`
                                // is returned and no second upload is started.
                                var fileInfo = UploadLocker.GetCurrent(request);
                                if (fileInfo == null)
                                {
                                    // Filled by `GetStreamFileInfo` through its out parameter; it
                                    // supplies the source path and timing that the upload thread
                                    // needs.
                                    TrackInMemDbItem dbTrack = null;
                                    MainService service = new MainService();
                                    Logging.LogInfo(ClassName, "OnCommand", $"Command Stream file: '{request.Title}', '{Track.GetAlbumName(request.Album)}', '{request.Artist}', {request.StartPos}, {request.Quality}");

                                    // Resolves the track from title, album and artist, and builds
                                    // the info for the requested start position and quality.
                                    fileInfo = service.GetStreamFileInfo(request.Title,
                                                                         request.Album,
                                                                         request.Artist,
                                                                         request.StartPos,
                                                                         request.Quality,
                                                                         out dbTrack);
                                    // The token is stored as a string and the error fields are
                                    // cleared before the info is returned and handed to the upload
                                    // thread. That thread fills these fields in only if the send
                                    // fails.
                                    fileInfo.Token = request.Token.ToString();
                                    fileInfo.ErrorMessage = string.Empty;
                                    fileInfo.ErrorType = string.Empty;

                                    Logging.LogInfo(ClassName, "OnCommand", $"File {fileInfo.OutFile} Info size: {fileInfo.FileSize}. Request start pos: {request.StartPos}. IsComplete? {fileInfo.IsComplete}");
                                    // Checks synchronously that the source file exists, so a
                                    // missing or empty file throws back through `Invoke`. It then
                                    // starts the background upload with this same `fileInfo`
                                    // object, which the thread keeps updating.
                                    RunUploadFileThread(request, fileInfo, dbTrack);
                                }
                                else
                                {
                                    // Marks the shared info of the running upload before returning
                                    // it to the caller.
                                    fileInfo.IsUploading = true;
                                }

                                // The caller gets the info right away; the upload itself may still
                                // be running on the background thread.
                                return fileInfo;
                            });
                            break;
                        }
                    case "PushUpdate":
                        {
                            // The type is named in full to pick the relay contract's
                            // `PushUpdateRequest`.
                            var request = e.Request.Decode<Syvolio.HomeDJ.ServiceModel.RelayContracts.PushUpdateRequest>();
                            e.Invoke(() =>
                            {
                                MainService service = new MainService();
                                return service.PushUpdate(request.Token.ToString(), request.Version);
                            });
                            break;
                        }
                    default:
                        // Unknown command names end up here. The exception is logged by the catch
                        // below and then rethrown to the base class's caller.
                        throw new NotImplementedException(string.Format("Command {0} not implemented.", e.Request.Command));
                }
            }
            catch (Exception ex)
            {
                // `throw;` rethrows the original exception with its stack trace once it has been
                // logged.
                Logging.LogError(ex.Message, ex);
                throw;
            }
            finally
            {
                // Runs for success and failure alike, logging the elapsed time in milliseconds
                // measured from the `start` captured on entry.
                Logging.LogInfo(ClassName, "OnCommand", string.Format("Command {0} executed in {1} ms", commandName, (DateTime.Now.Subtract(start).TotalMilliseconds)));
            }
        }

        /// <summary>
        /// Connects as a client to the TCP File Upload server (Streamer component)
        /// </summary>
        /// <param name="port">The local port to open the socket on.</param>
        /// <param name="fileInfo">The file information.</param>
        /// <returns></returns>
        private static TcpClient Connect(int port, StreamFileInfo fileInfo)
        {
            // Used once, for the streamer's single JSON reply to the header.
            var buffer = new byte[65536];
            WebResponse<long> intResponse = null;

            TcpClient client = null;
            try
            {
                //Create TCP socket...
                client = new TcpClient();

                //Increase timeout for large uploads: 60 seconds...?
                client.ReceiveTimeout = 60 * 1000;
                // Both timeouts are 60 seconds and apply to the blocking `Send` and `Receive`
                // calls on this socket, including every data send in `SendTrackViaTcp`.
                client.SendTimeout = 60 * 1000;

                //Connect
                var connectResult = client.BeginConnect(RequestUrls.RELAY_HOST, port, null, null);
                // Waits at most 20 seconds for the connect. The wait's own result is ignored; the
                // `Connected` check that follows decides whether to give up.
                connectResult.AsyncWaitHandle.WaitOne(20*1000);
                
                //Too slow? Abort...
                if (!client.Connected)
                    throw new TimeoutException("Timeout while trying to connect to Streamer");
                
                // Completes the asynchronous connect, so any error that occurred while connecting
                // is raised here.
                client.EndConnect(connectResult);

                //Send Header
                string data = JsonSerializer.Serialize<StreamFileInfo>(fileInfo);
                // The header is the `StreamFileInfo` serialized as UTF-8 JSON, with no length
                // prefix or delimiter. A send count of 0 is treated as a failure.
                if (client.Client.Send(Encoding.UTF8.GetBytes(data)) > 0)
                {
                    // The reply is read with one `Receive` call, so it has to arrive in that read
                    // and fit in the 65536-byte buffer to deserialize as `WebResponse<long>`.
                    var size = client.Client.Receive(buffer, 0, buffer.Length, SocketFlags.None);
                    if (size > 0)
                    {
                        data = Encoding.UTF8.GetString(buffer, 0, size);
                        intResponse = JsonSerializer.Deserialize<WebResponse<long>>(data);
                        // A non-empty `ErrorMessage` from the streamer is turned into an exception
                        // carrying that text.
                        if (!string.IsNullOrEmpty(intResponse.ErrorMessage))
                        {
                            throw new Exception(intResponse.ErrorMessage);
                        }
                    }
                    else
                    {
                        throw new Exception("Unable to read response.");
                    }
                }
                else
                {
                    throw new Exception("Unable to send request.");
                }

                // A negative `Value` in the reply, for example -1, means the streamer has
                // cancelled this file. The socket is closed and a `FileNotFoundException` is
                // thrown.
                if (intResponse != null && intResponse.Value < 0)
                {
                    // After the close here, `client` is null, so the catch block below finds
                    // nothing left to close.
                    if (client != null)
                    {
                        client.Close();
                        client = null;
                    }

                    Logging.LogError($"File {fileInfo.OutFile} was canceled.");
                    throw new FileNotFoundException($"File {fileInfo.OutFile} was canceled.");
                }

                return client;
            }
            catch
            {
                // Any failure closes the socket before the exception is rethrown, so the caller
                // never receives a half-open client. Errors from the close itself are ignored.
                try
                {
                    if (client != null)
                    {
                        client.Close();
                        client = null;
                    }
                }
                catch { }
                throw;
            }
        }

        /// <summary>
        /// Uploads a file via a TCP Socket
        /// </summary>
        /// <param name="track">The track.</param>
        /// <param name="fileInfo">The file information.</param>
        /// <param name="lockerItem">The locker item.</param>
        /// <param name="quality">The quality.</param>
        /// <param name="gain">The gain.</param>
        /// <returns></returns>
        private int SendTrackViaTcp(TrackInMemDbItem track, StreamFileInfo fileInfo, RelayProcessor.LockerItem lockerItem, int quality, int? gain)
        {
            // Each read from the track stream takes at most 65535 bytes, and each chunk is sent as
            // one socket `Send`.
            var buffer = new byte[65535];
            var startDate = DateTime.Now;
            // Counts only bytes confirmed by `Send`. It is reported to analytics in the finally
            // block, whatever the outcome.
            long totalSent = 0;
            TcpClient client = null;
            
            Logging.LogInfo(ClassName, "SendTrackViaTcp", "SendTrackViaTcp started: " + fileInfo.OutFile);

            try
            {
                ///// STEP 1: Check if proxy server is configured ---------------------------
                HSrvClient.LogUploadMessage("RepayProcessor.SendTrackViaTcp", track.SourceFilePath, track.StartTime, track.Duration, "SendTrackViaTcp started");
                
                // Our TCP send does not implement using a proxy
                ProxyUtility.Init();
                // After `ProxyUtility.Init`, a configured default web proxy makes this method
                // refuse the TCP path. The `InvalidOperationException` is caught below, marking
                // the upload failed and returning 1.
                if(Enterprise.Net.Proxy.UseDefaultWebProxy)
                {
                    Logging.LogWarn("Socket proxy is not implemented.");
                    HSrvClient.LogUploadMessage("RepayProcessor.SendTrackViaTcp", track.SourceFilePath, track.StartTime, track.Duration, "Socket proxy is not implemented");
                    throw new InvalidOperationException("TCP upload is not supported");
                }

                ///// STEP 2: Open service lib connection, download track and open streamer connection
                int pos = (int)fileInfo.StartPos;
                MainService service = new MainService();
                // `UploadStart` returns the position to resume from, which replaces
                // `fileInfo.StartPos`, and the port that `Connect` uses.
                FileUploadResponse2 uploadResponse = fileInfo.UploadStart();
                pos = (int)uploadResponse.Position;

                Logging.LogInfo(ClassName, "SendTrackViaTcp", "SendTrackViaTcp: Allocating stream");
                // The track stream starts at the resume position with the request's quality and
                // gain, and is disposed when the loop ends or throws.
                using (TrackStream s = service._streamFile(track, fileInfo.Title, fileInfo.Album, fileInfo.Artist, pos, quality, gain))
                {
                    HSrvClient.LogUploadMessage("RepayProcessor.SendTrackViaTcp", track.SourceFilePath, track.StartTime, track.Duration, $"Got Stream {s != null}");
                    // The loop ends when `Read` returns 0. If the very first read returns 0, no
                    // socket is opened, but the size is still recorded and `UploadEnd` is still
                    // called.
                    var read = s.Read(buffer, 0, buffer.Length);
                    while (read > 0)
                    {
                        // The cancel flag raised by `UploadLocker.Cancel` is checked before each
                        // chunk. Throwing here sends control to the catch that returns -1, which
                        // calls neither `UploadEnd` nor `UploadFailed`.
                        if (lockerItem.Canceled)
                        {
                            throw new OperationCanceledException();
                        }

                        var sent = 0;
                        // The streamer connection is opened lazily, just before the first chunk is
                        // sent, and then reused for the rest of the loop.
                        if (client == null) 
                        { 
                            client = Connect(uploadResponse.Port, fileInfo); 
                            HSrvClient.LogUploadMessage("RepayProcessor.SendTrackViaTcp", track.SourceFilePath, track.StartTime, track.Duration, "Connected");
                        }

                        if (client != null)
                        {
                            // A send that writes fewer bytes than were read is treated as a failed
                            // upload and not retried.
                            sent = client.Client.Send(buffer, 0, read, SocketFlags.None);
                            if (sent != read)
                            {
                                throw new InvalidDataException($"SendTrackViaTcp: Read {read} bytes, but sent {sent} bytes.");
                            }
                            totalSent += sent;
                        }

                        // Progress is written back to the shared `fileInfo`. For example, starting
                        // at 0, three full reads of 65535 bytes leave `StartPos` at 196605.
                        pos += read;
                        fileInfo.StartPos = pos;
                        read = s.Read(buffer, 0, buffer.Length);
                    }
                    // A converted stream reports its `Length` and an unconverted one its `Size`.
                    // The value is narrowed to int, and `IsComplete` mirrors whether conversion
                    // happened.
                    fileInfo.FileSize = (int)(s.IsConverted ? s.Length : s.Size);
                    fileInfo.IsComplete = s.IsConverted;

                    // Called only after every chunk has been sent and the size has been recorded.
                    fileInfo.UploadEnd();

                    Console.WriteLine("----------------------------------------------------");
                    Console.WriteLine($"TCP UPLOAD COMPLETED: {fileInfo.IsComplete}, Size: {fileInfo.FileSize}");
                    Console.WriteLine("----------------------------------------------------");
                    return 0;
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation returns -1, which `RunUploadFileThread` logs and records as the
                // status code.
                return -1;
            }
            catch (Exception ex)
            {
                HSrvClient.LogUploadMessage("RepayProcessor.SendTrackViaTcp", track.SourceFilePath, track.StartTime, track.Duration, ex.Message, ex.StackTrace);

                // The error type and message are stored on the shared info before `UploadFailed`
                // is called, so the failure reason stays on that object.
                fileInfo.ErrorType = ex.GetName();
                fileInfo.ErrorMessage = ex.Message;
                fileInfo.UploadFailed();
                // 1 is the failure code; 0 is success and -1 is cancellation.
                return 1;
            }
            finally
            {
                // Analytics are sent on every outcome, with the sent byte count and the duration
                // in whole seconds, both cast to int.
                GA.SendEvent("StreamSong", "TCP", (int)totalSent);
                GA.SendTiming("RelayProcessor", "SendTrackViaTcp", (int)DateTime.Now.Subtract(startDate).TotalSeconds);

                // The socket is closed here on every path, and any error from the close is
                // ignored.
                if (client != null)
                {
                    try
                    {
                        Logging.LogInfo(ClassName, "SendTrackViaTcp", "SendTrackViaTcp: Closing socket");
                        client.Close();
                    }
                    catch { }
                }
                HSrvClient.LogUploadMessage("RepayProcessor.SendTrackViaTcp", track.SourceFilePath, track.StartTime, track.Duration, "SendTrack2 ended");
            }
        }

        /// <summary>
        /// Uploads a file through Windows Communication Foundation WCF
        /// </summary>
        /// <param name="track">The track.</param>
        /// <param name="fileInfo">The file information.</param>
        /// <param name="lockerItem">The locker item.</param>
        /// <param name="quality">The quality.</param>
        /// <param name="gain">The gain.</param>
        /// <returns></returns>
        private int SendTrackViaWcf(TrackInMemDbItem track, StreamFileInfo fileInfo, RelayProcessor.LockerItem lockerItem, int quality, int? gain)
        {
            // `totalSent` is set from the stream only after `StreamSong` returns, so a failed call
            // reports 0 to analytics.
            var buffer = new byte[65535];
            long totalSent = 0;
            var startDate = DateTime.Now;

            Logging.LogInfo(ClassName, "SendTrackViaWcf", $"******** {ClassName} SendTrackViaWcf TRACK STARTED: {fileInfo.OutFile}");

            try
            {
                ///// STEP 1: TRUNK OPERATIONS ------------------------------------------------
                HSrvClient.LogUploadMessage("RepayProcessor.SendTrackViaWcf", track.SourceFilePath, track.StartTime, track.Duration, "SendTrackViaWcf started");

                int pos = (int)fileInfo.StartPos;
                MainService service = new MainService();
                // As in the TCP path, the position returned by `UploadStart` becomes the point
                // from which the stream is produced and the header's `StartPos`.
                var uploadResponse = fileInfo.UploadStart();
                pos = (int)uploadResponse.Position;
                Console.WriteLine("Allocating stream");

                bool isConverted = false;

                ///// STEP 2: Open service lib connection, download track and open streamer connection ---
                using (FileUploadClient fileUpload = FileUploadClient.GetInstance())
                {
                    // Logged once the upload client has been obtained; it is disposed after the
                    // track stream.
                    HSrvClient.LogUploadMessage("RepayProcessor.SendTrackViaWcf", track.SourceFilePath, track.StartTime, track.Duration, "Connected");

                    using (TrackStream s = service._streamFile(track, fileInfo.Title, fileInfo.Album, fileInfo.Artist, pos, quality, gain))
                    {
                        HSrvClient.LogUploadMessage("RepayProcessor.SendTrackViaWcf", track.SourceFilePath, track.StartTime, track.Duration, $"Got Stream {s != null}");

                        ///// STEP 3: Building header to send to streamer... --------------------------------
                        FileUploadContracts.FileUploadRequestHeader header = new FileUploadContracts.FileUploadRequestHeader()
                        {
                            Type = "TRACK", //we upload tracks only in this case
                            ID = 0,
                            OutFile = fileInfo.OutFile,
                            StartPos = pos,
                            Token = fileInfo.Token
                        };
                    

                        ///// STEP 4: UPLOAD --------------------------------------------------------
                        //read all and send until EOF reached or cancel...
                        HSrvClient.LogUploadMessage("RepayProcessor.SendTrackViaWcf", fileInfo.OutFile, track.StartTime, track.Duration, "Calling StreamSong");
                        // The encrypted header and the whole track stream are passed to
                        // `StreamSong`, which reads the stream itself. This method continues only
                        // after that call returns.
                        fileUpload.StreamSong(header.Encrypt(), s);
                        // Both values are read after `StreamSong` has consumed the stream, while
                        // it is still open inside the using block.
                        isConverted = s.IsConverted;
                        totalSent = s.IsConverted ? s.Length : s.Size;
                    }
                }

                ///// STEP 5: FINAL MONTAN --------------------------------------------------
                HSrvClient.LogUploadMessage("RepayProcessor.SendTrackViaWcf", track.SourceFilePath, track.StartTime, track.Duration, $"Is converted? {isConverted}");
                // The size, narrowed to int, and the completion flag are copied to the shared info
                // before `UploadEnd` is called.
                fileInfo.FileSize = (int)totalSent;
                fileInfo.IsComplete = isConverted;
                fileInfo.UploadEnd();
                return 0;
            }
            catch (OperationCanceledException)
            {
                // Returned when an `OperationCanceledException` escapes the upload call; other
                // exceptions are handled by the next catch.
                return -1;
            }
            catch (Exception ex)
            {
                // Records the failure on the shared info the same way as the TCP path, then
                // returns 1.
                HSrvClient.LogUploadMessage("RepayProcessor.SendTrackViaWcf", track.SourceFilePath, track.StartTime, track.Duration, ex.Message, ex.StackTrace);
                fileInfo.ErrorType = ex.GetName();
                fileInfo.ErrorMessage = ex.Message;
                fileInfo.UploadFailed();
                return 1;
            }
            finally
            {
                // Timing and byte count are reported under the "WCF" label on every outcome.
                GA.SendTiming("RelayProcessor", "SendTrackViaWcf", (int)DateTime.Now.Subtract(startDate).TotalSeconds);
                GA.SendEvent("StreamSong", "WCF", (int)totalSent);
                HSrvClient.LogUploadMessage("RepayProcessor.SendTrackViaWcf", track.SourceFilePath, track.StartTime, track.Duration, "SendTrackViaWcf ended");
                Logging.LogInfo(ClassName, "SendTrackViaWcf", $"******** {ClassName} SendTrackViaWcf TRACK ENDED: {fileInfo.OutFile}");
            }
        }

        /// <summary>
        /// Sends the track using chunks.
        /// </summary>
        /// <param name="track">The track.</param>
        /// <param name="fileInfo">The file information.</param>
        /// <param name="lockerItem">The locker item.</param>
        /// <param name="quality">The quality.</param>
        /// <param name="gain">The gain.</param>
        /// <returns></returns>
        private int SendTrackUsingChunks(TrackInMemDbItem track, StreamFileInfo fileInfo, RelayProcessor.LockerItem lockerItem, int quality, int? gain)
        {
            var buffer = new byte[65535];
            long totalSent = 0;
            var startDate = DateTime.Now;
            
            Logging.LogInfo(ClassName, "SendTrackUsingChunks", $"******** {ClassName} SendTrackUsingChunks TRACK STARTED: {fileInfo.OutFile}");

            try
            {
                ///// STEP 1: TRUNK OPERATIONS ------------------------------------------------
                HSrvClient.LogUploadMessage("RepayProcessor.SendTrackUsingChunks", track.SourceFilePath, track.StartTime, track.Duration, "SendTrackUsingChunks started");

                // The resume position comes from `UploadStart`, overriding the start position
                // already on the info.
                int pos = (int)fileInfo.StartPos;
                MainService service = new MainService();
                var uploadResponse = fileInfo.UploadStart();
                pos = (int)uploadResponse.Position;
                Console.WriteLine("Allocating stream");

                bool isConverted = false;

                ///// STEP 2: Open service lib connection, download track and open streamer connection ---
                {
                    // No connection is opened up front in this path; the chunk upload model
                    // handles transport inside its `Upload` call.
                    HSrvClient.LogUploadMessage("RepayProcessor.SendTrackUsingChunks", track.SourceFilePath, track.StartTime, track.Duration, "Connected");

                    using (TrackStream s = service._streamFile(track, fileInfo.Title, fileInfo.Album, fileInfo.Artist, pos, quality, gain))
                    {
                        HSrvClient.LogUploadMessage("RepayProcessor.SendTrackUsingChunks", track.SourceFilePath, track.StartTime, track.Duration, $"Got Stream {s != null}");

                        ///// STEP 3: Building header to send to streamer... --------------------------------
                        var header = new FileUploadContracts.FileUploadRequestHeader()
                        {
                            Type = "TRACK", //we upload tracks only in this case
                            ID = 0,
                            OutFile = fileInfo.OutFile,
                            StartPos = pos,
                            Token = fileInfo.Token
                        };

                        ///// STEP 4: UPLOAD --------------------------------------------------------
                        //read all and send until EOF reached or cancel...
                        HSrvClient.LogUploadMessage("RepayProcessor.SendTrackUsingChunks", fileInfo.OutFile, track.StartTime, track.Duration, "Calling StreamSong");
                        // `Guid.Parse` requires the token string to be a valid GUID. A malformed
                        // token throws a `FormatException`, which the general catch turns into
                        // failure code 1. The header is built here only to carry the output file
                        // name and token.
                        new ChunkFileUploadModel().Upload(ChunkFileUploadType.Song, Guid.Parse(header.Token), header.OutFile, s);
                        // Read after `Upload` has consumed the stream, with the same size rule as
                        // the other paths.
                        isConverted = s.IsConverted;
                        totalSent = s.IsConverted ? s.Length : s.Size;
                    }
                }

                ///// STEP 5: FINAL MONTAN --------------------------------------------------
                HSrvClient.LogUploadMessage("RepayProcessor.SendTrackUsingChunks", track.SourceFilePath, track.StartTime, track.Duration, $"Is converted? {isConverted}");
                // Same completion bookkeeping as the WCF path.
                fileInfo.FileSize = (int)totalSent;
                fileInfo.IsComplete = isConverted;
                fileInfo.UploadEnd();
                return 0;
            }
            catch (OperationCanceledException)
            {
                // Cancellation code, matching the other two send methods.
                return -1;
            }
            catch (Exception ex)
            {
                // The failure is logged with the "SendTrackViaWcf" tag, even though this is the
                // chunk path.
                HSrvClient.LogUploadMessage("RepayProcessor.SendTrackViaWcf", track.SourceFilePath, track.StartTime, track.Duration, ex.Message, ex.StackTrace);
                fileInfo.ErrorType = ex.GetName();
                fileInfo.ErrorMessage = ex.Message;
                fileInfo.UploadFailed();
                return 1;
            }
            finally
            {
                // Analytics for this path use the "Chunks" label for both timing and byte count.
                GA.SendTiming("RelayProcessor", "Chunks", (int)DateTime.Now.Subtract(startDate).TotalSeconds);
                GA.SendEvent("StreamSong", "Chunks", (int)totalSent);
                HSrvClient.LogUploadMessage("RepayProcessor.SendTrackViaWcf", track.SourceFilePath, track.StartTime, track.Duration, "SendTrackViaWcf ended");
                Logging.LogInfo(ClassName, "SendTrackUsingChunks", $"******** {ClassName} SendTrackViaWcf TRACK ENDED: {fileInfo.OutFile}");
            }
        }

        ///#region Locker

        public class LockerItem
        {
            /// <summary>
            /// Gets or sets the request.
            /// </summary>
            /// <value>
            /// The request.
            /// </value>
            public StreamFileRequest Request { get; set; }

            /// <summary>
            /// Gets or sets the file information.
            /// </summary>
            /// <value>
            /// The file information.
            /// </value>
            public StreamFileInfo FileInfo { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether this <see cref="LockerItem"/> is canceled.
            /// </summary>
            /// <value>
            ///   <c>true</c> if canceled; otherwise, <c>false</c>.
            /// </value>
            public bool Canceled { get; set; }
        }

        /// <summary>
        /// Registers a file upload on construction and removes it on dispose, so a `using` block
        /// marks the time an upload is active for its token and hashed file name.
        /// </summary>
        public class UploadLocker : IDisposable
        {
            /// <summary>
            /// The static list is shared by every instance and thread. Every read and write of it
            /// happens under `lock (_uploaders)`.
            /// </summary>
            private static List<LockerItem> _uploaders = new List<LockerItem>();
            /// <summary>
            /// True when an entry with the same key already existed at construction. Such an
            /// instance does not own that entry and leaves it in place on dispose.
            /// </summary>
            private bool _isInQueue = false;
            /// <summary>
            /// Points at the owned entry, or at the existing entry when this instance is in the
            /// queue.
            /// </summary>
            private LockerItem _item;

            /// <summary>
            /// Initializes a new instance of the <see cref="UploadLocker"/> class.
            /// </summary>
            /// <param name="request">The request.</param>
            /// <param name="fileInfo">The file information.</param>
            public UploadLocker(StreamFileRequest request, StreamFileInfo fileInfo)
            {
                // The lookup and the add happen under one lock, so two threads with the same key
                // cannot both add an entry.
                lock (_uploaders)
                {
                    string fileName = request.GetHashedFileName();
                    // Two requests share a key when the tokens are equal and the hashed file names
                    // are equal.
                    _item = _uploaders.Where(m => m.Request.Token == request.Token && m.Request.GetHashedFileName() == fileName).FirstOrDefault();
                    if (_item == null)
                    {
                        var item = new LockerItem() { Request = request, FileInfo = fileInfo };
                        _uploaders.Add(item);
                        _item = item;
                    }
                    else
                    {
                        // A duplicate adds nothing; `Item` then returns the existing owner's
                        // entry, including its cancel flag.
                        _isInQueue = true;
                    }
                }
            }

            /// <summary>
            /// Gets the item.
            /// </summary>
            /// <value>
            /// The item.
            /// </value>
            public LockerItem Item { get { return _item; } }

            /// <summary>
            /// Gets a value indicating whether this instance is in queue.
            /// </summary>
            /// <value>
            /// <c>true</c> if this instance is in queue; otherwise, <c>false</c>.
            /// </value>
            public bool IsInQueue { get { return _isInQueue; } }

            /// <summary>
            /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
            /// </summary>
            public void Dispose()
            {
                // A queued instance returns without touching the list, so the running upload keeps
                // its entry.
                if (_isInQueue)
                {
                    return;
                }
                lock (_uploaders)
                {
                    // Removes the first entry matching the key. Since the constructor adds only
                    // when no match exists, there is at most one such entry.
                    for (int i = 0; i < _uploaders.Count; i++)
                    {
                        var it = _uploaders[i];
                        // The hashed file name is recomputed for each entry on every comparison.
                        if (it.Request.Token == _item.Request.Token && it.Request.GetHashedFileName() == _item.Request.GetHashedFileName())
                        {
                            _uploaders.RemoveAt(i);
                            _item = null;
                            return;
                        }
                    }
                }
            }

            /// <summary>
            /// Gets the current.
            /// </summary>
            /// <param name="request">The request.</param>
            /// <returns></returns>
            public static StreamFileInfo GetCurrent(StreamFileRequest request)
            {
                // Read under the same lock, so it never sees the list while another thread is
                // changing it.
                lock (_uploaders)
                {
                    var fileName = request.GetHashedFileName();
                    var item = _uploaders.Where(m => m.Request.Token == request.Token && m.Request.GetHashedFileName() == fileName).FirstOrDefault();
                    if(item != null) 
                    { 
                        // Returns the `StreamFileInfo` object that the upload thread is updating,
                        // not a copy made here.
                        return item.FileInfo;
                    }
                    return null;
                }
            }

            /// <summary>
            /// Cancels the specified token.
            /// </summary>
            /// <param name="token">The token.</param>
            /// <param name="fileName">Name of the file.</param>
            public static void Cancel(Guid token, string fileName)
            {
                // Only sets the flag; the entry stays in the list until the owning `UploadLocker`
                // is disposed.
                lock (_uploaders)
                {
                    Console.WriteLine($"Trying to cancel: {token}, File: {fileName}");
                    // Matches on the token and on `fileName` as given, against each entry's hashed
                    // file name.
                    var item = _uploaders.Where(m => m.Request.Token == token && m.Request.GetHashedFileName() == fileName).FirstOrDefault();
                    if (item != null)
                    {
                        Console.WriteLine($"Canceled: {token}, File: {fileName}");
                        item.Canceled = true;
                    }
                    else
                    {
                        Console.WriteLine($"Canceled item not found: {token}, File: {fileName}");
                    }
                }
            }
        }

        ///#endregion

        /// <summary>
        /// 
        /// </summary>
        /// <param name="request"></param>
        /// <param name="fileInfo"></param>
        /// <param name="dbTrack"></param>
        /// <exception cref="System.IO.FileNotFoundException"></exception>
        protected void RunUploadFileThread(StreamFileRequest request, StreamFileInfo fileInfo, TrackInMemDbItem dbTrack)
        {
            // The existence check runs under an `Impersonator` built from the stored credential
            // for the source path's UNC share.
            using (new Impersonator("RunUploadFileThread", StreamerSettings.GetCredential(Utilities.GetUNCShare(dbTrack.SourceFilePath)), dbTrack.SourceFilePath))
            {
                FileInfo info = new FileInfo(dbTrack.SourceFilePath);
                // A zero-length file is treated the same as a missing one. This check runs on the
                // calling thread, so the exception reaches the StreamFile command before any
                // thread is started.
                if (!info.Exists || info.Length == 0)
                {
                    throw new FileNotFoundException($"File not found: {dbTrack.SourceFilePath}");
                }
            }

            // The info and the track are passed in as a tuple argument; `request` is captured by
            // the lambda from this method's parameter.
            MyThread<Tuple<StreamFileInfo, TrackInMemDbItem>> thread = new MyThread<Tuple<StreamFileInfo, TrackInMemDbItem>>("Relay_StreamFile2",
                (item)
                    => //use sync to no cause race condition
                    {
                        try
                        {
                            StreamFileInfo fileInfo = item.Item1;
                            TrackInMemDbItem dbTrack = item.Item2;
                            HSrvClient.LogUploadMessage("RepayProcessor.StreamFile", dbTrack.SourceFilePath, dbTrack.StartTime, dbTrack.Duration, $"Upload Thread Started in {StreamerSettings.UploadType} mode");
                            // The locker is registered at the start of the thread and removed when
                            // the using block ends, whatever the outcome.
                            using (var locker = new UploadLocker(request, fileInfo))
                            {
                                // When another upload for the same token and file is already
                                // registered, this thread sends nothing and ends.
                                if (!locker.IsInQueue)
                                {
                                    // Stays -100 when `UploadType` matches none of the three
                                    // names; for example, "http" records -100 without any upload.
                                    var status = -100;

                                    //Send file to Streamer via a WCF Web service connection (WebHttpBinding)
                                    if (StreamerSettings.UploadType == "wcf")
                                    {
                                        HSrvClient.LogUploadMessage("RepayProcessor.StreamFile", dbTrack.SourceFilePath, dbTrack.StartTime, dbTrack.Duration, "Starting track upload using WCF.");
                                        // Each transport check is an exact string comparison, and
                                        // the result of the chosen sender becomes the status code.
                                        status = SendTrackViaWcf(dbTrack, fileInfo, locker.Item, request.Quality, request.GetGain());
                                    }

                                    //Send file to Streamer via a TCP connection (System.Net.Tcp)
                                    if (StreamerSettings.UploadType == "tcp")
                                    {
                                        HSrvClient.LogUploadMessage("RepayProcessor.StreamFile", dbTrack.SourceFilePath, dbTrack.StartTime, dbTrack.Duration, "Starting track upload using TCP");
                                        // The TCP sender is the one that polls
                                        // `locker.Item.Canceled` between buffers.
                                        status = SendTrackViaTcp(dbTrack, fileInfo, locker.Item, request.Quality, request.GetGain());
                                    }
                                    
                                    //Send file to Streamer via a Http/s Rest Service (Chunks)
                                    if (StreamerSettings.UploadType == "chunk")
                                    {
                                        HSrvClient.LogUploadMessage("RepayProcessor.StreamFile", dbTrack.SourceFilePath, dbTrack.StartTime, dbTrack.Duration, "Starting track upload using Chunks");
                                        // The chunk sender receives the same locker item, quality
                                        // and gain as the other senders.
                                        status = SendTrackUsingChunks(dbTrack, fileInfo, locker.Item, request.Quality, request.GetGain());
                                    }

                                    // The code is 0 for success, 1 for failure, -1 for
                                    // cancellation, or -100 when no transport ran.
                                    HSrvClient.LogUploadMessage("RepayProcessor.StreamFile", dbTrack.SourceFilePath, dbTrack.StartTime, dbTrack.Duration, "Track sent code: " + status);
                                    // Reports the transport name and the status code to analytics.
                                    GA.RecordRelayUpload(StreamerSettings.UploadType, status);
                                }
                            }
                        }
                        catch (ThreadAbortException)
                        {
                        }
                        catch (Exception ex)
                        {
                            // Any other exception, including one thrown while registering the
                            // locker, is logged here and ends the thread.
                            Logging.LogError(ex.Message, ex);
                        }
                    }
            );
            // The thread is marked as background before it is started.
            thread.IsBackground = true;
            
            Logging.LogInfo(ClassName, "RunUploadFileThread", "Starting thread");
            // Started last, after the file check has passed; `RunUploadFileThread` returns without
            // waiting for the upload.
            thread.Start(new Tuple<StreamFileInfo, TrackInMemDbItem>(fileInfo, dbTrack));
        }
    }
}
