/*
 * Runs the local end of the WebSocket relay. Open picks a relay port, or the fixed port 80, then
 * connects and authorizes a WSClient or WSClient80 with the session token and subscribes to its
 * command, close and failure events. Each incoming command is dispatched by name to a new
 * MainService instance, and the result is written into the response that the client sends back.
 * Socket errors and unexpected closes are reported through OnFailed, while Close marks the close
 * as expected before disposing the client. AnalyticsTransport and Port reflect the client and port
 * chosen by the latest Open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Syvolio.HomeDJ.Client.Shared;
using Syvolio.HomeDJ.Extensions;
using Syvolio.HomeDJ.Interfaces;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.ServiceModel.Exceptions;
using Syvolio.HomeDJ.ServiceModel.RelayContracts;
using RequestUrls = Syvolio.HomeDJ.Client.UnEncrypted.RequestUrls;
using Enterprise.Diagnostics;
using Enterprise;
using Newtonsoft.Json;

namespace Syvolio.Privelix.ServiceLib.Relay
{
    public class WebSocketRelayProcessor : RelayProcessor
    {
        /// <summary>
        /// Set only by Close, so that the Closed event caused by Close or Dispose is not reported
        /// as a failure.
        /// </summary>
        private bool isCloseExpected;
        /// <summary>
        /// Either a WSClient or a WSClient80, chosen in Open; null before the first Open.
        /// </summary>
        private WSClientBase _client;

        private static String ClassName = "WebSocketRelayProcessor";

        private int _port;
        /// <summary>
        /// Fixed at construction. When true, Open uses port 80 and WSClient80 instead of asking for
        /// the best relay port.
        /// </summary>
        private bool _usePort80;

        /// <summary>
        /// Transport label of the current client, or "unknown" while no client has been created.
        /// </summary>
        public override string AnalyticsTransport
        {
            get
            {
                if (_client != null)
                {
                    return _client.AnalyticsTransport;
                }
                return "unknown";
            }
        }

        /// <summary>
        /// Cast to ushort; 0 until Open runs, and 80 in port-80 mode.
        /// </summary>
        public override ushort Port
        {
            get { return (ushort)_port; }
        }

        /// <summary>
        /// The base gets empty strings, and no connection is made until Open.
        /// </summary>
        public WebSocketRelayProcessor(bool usePort80)
            : base(String.Empty, String.Empty)
        {
            this._usePort80 = usePort80;
            isCloseExpected = false;
            Logging.LogInfo(ClassName, "WebSocketRelayProcessor", "Created Socket Relay");
        }

        /// <summary>
        /// Commands are handled in _client_OnCommand instead, so this base hook does nothing.
        /// </summary>
        protected override void OnCommand(RelayCommandEventArgs e)
        {
        }

        /// <summary>
        /// Throws NoRelayPortsFoundException when no port is offered and lets the client factories'
        /// timeout and authentication exceptions propagate. Event handlers are attached only after
        /// the client is connected and authorized.
        /// </summary>
        public override void Open()
        {

            //Select port first, else use 80
            if (!_usePort80)
            {
                // A return of 0 means no relay port is available.
                _port = HSrvClient.webSocketGetBestServer();
                if (_port == 0)
                {
                    Logging.LogWarn("Port not found");
                    throw new NoRelayPortsFoundException("No relay ports found.");
                }

                HomeServerServicesClient.LogPortOpeningProcess(0, string.Empty, string.Empty, _port, "CONNECTING...");
            }
            else
            {
                _port = 80;
            }

            // Cleared first so that, if Create throws, AnalyticsTransport reports "unknown" rather
            // than the previous client.
            _client = null;

            if (!_usePort80)
            {
                _client = WSClient.Create(ClassName, _port, Session.Current.SecurityToken);
            }
            else
            {
                HomeServerServicesClient.LogPortOpeningProcess(0, string.Empty, string.Empty, _port, "CONNECTING TO WEB SOCKET SERVER...");
                _client = WSClient80.Create(ClassName, Session.Current.SecurityToken);
            }

            // Subscribed only after Create returns, so a binary command that arrives during
            // authorization finds no handler here.
            _client.OnCommand += new EventHandler<WebSocketRelayCommand>(_client_OnCommand);
            _client.OnClosed += new EventHandler(_client_OnClosed);
            _client.OnFailed += new EventHandler<SuperSocket.ClientEngine.ErrorEventArgs>(_client_OnFailed);

            HomeServerServicesClient.LogPortOpeningProcess(0, string.Empty, string.Empty, _port, "WS RELAY CONNECTED");
        }

        /// <summary>
        /// Socket errors are passed on with the reason "Unknown".
        /// </summary>
        private void _client_OnFailed(object sender, SuperSocket.ClientEngine.ErrorEventArgs e)
        {
            OnFailed(new RelayFailedEventArgs(e.Exception, "Unknown"));
        }

        /// <summary>
        /// A close after Close() is expected and ignored; any other close is reported as a failure.
        /// </summary>
        private void _client_OnClosed(object sender, EventArgs e)
        {
            if (!isCloseExpected)
            {
                OnFailed(new RelayFailedEventArgs(new Exception("Unexpected connection close."), "Unknown"));
            }
        }

        /// <summary>
        /// Runs synchronously inside WSClient's data handler, which sends e.Response once this
        /// method returns. The response is created with the request id first, so every command gets
        /// a reply: an unrecognized name leaves the response without data, and an exception from
        /// parsing or from the service is stored with SetException.
        /// </summary>
        private void _client_OnCommand(object sender, WebSocketRelayCommand e)
        {
            try
            {
                //Got response from web socket server and(or) client
                Console.WriteLine("********************************************");
                Console.WriteLine("Received command: " + e.Command.Command);
                Console.WriteLine("********************************************");

                e.Response = new WebSocketResponse(e.Command.RequestID);

                // A new service instance is created per command. Every case passes the session
                // token, except GetData, which forwards the token carried in its own JSON payload.
                MainService service = new MainService();


                switch (e.Command.Command)
                {
                    case "GetData":
                        //Process Web Service Request
                        GetDataRequest request = JsonConvert.DeserializeObject<GetDataRequest>(System.Text.Encoding.UTF8.GetString(e.Command.Data));

                        // Only Args, Method and Token are copied from the UTF-8 JSON payload into
                        // a fresh request.
                        string result = service.GetData(new GetDataRequest
                        {
                            Args = request.Args,
                            Method = request.Method,
                            Token = request.Token,
                        });

                        e.Response.SetData<string>(result);
                        break;
                    case "PushUpdate":
                        string version = e.Command.Items["version"];
                        e.Response.SetData<string>(service.PushUpdate(Session.Current.SecurityToken.ToString(), version));
                        break;
                    case "GetServerState":
                        {
                            ServerStateInfo stateInfo = service.GetServerState(Session.Current.SecurityToken.ToString());
                            e.Response.SetData<ServerStateInfo>(stateInfo);
                            break;
                        }
                    case "StartLibraryScan":
                        service.StartLibraryScan(Session.Current.SecurityToken.ToString());
                        e.Response.SetData<string>(string.Empty);
                        break;
                    case "CheckConnection":
                        {
                            bool check = service.CheckConnection(Session.Current.SecurityToken.ToString());
                            e.Response.SetData<bool>(check);
                            break;
                        }
                    case "RefreshLibrary":
                        {
                            bool check = service.RefreshLibrary(Session.Current.SecurityToken.ToString());
                            e.Response.SetData<bool>(check);
                            break;
                        }
                    case "StopConversion":
                        {
                            string file = e.Command.Items["fileName"];
                            service.StopConversion(Session.Current.SecurityToken.ToString(), file);
                            e.Response.SetData<string>(string.Empty);
                            break;
                        }
                    case "ValidateToken":
                        {
                            bool check = service.ValidateToken(Session.Current.SecurityToken.ToString());
                            e.Response.SetData<bool>(check);
                            break;
                        }
                    case "CheckVersion":
                        {
                            e.Response.SetData<VersionResponse>(service.CheckVersion(Session.Current.SecurityToken.ToString()));
                            break;
                        }
                    case "GetArtwork":
                        {
                            String artist = e.Command.Items["artist"];
                            String album = e.Command.Items["album"];
                            // Boolean.Parse accepts only "True" or "False", in any case and with
                            // surrounding spaces; anything else throws FormatException and becomes
                            // an exception response.
                            bool thumb = Boolean.Parse(e.Command.Items["thumb"]);
                            bool nocache = Boolean.Parse(e.Command.Items["nocache"]);
                            MemoryStream file = service.GetArtwork(Session.Current.SecurityToken.ToString(), artist, album, thumb, nocache);
                            // A null or empty stream is answered with a zero-length array.
                            if ((file != null) && (file.Length > 0))
                            {
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    try
                                    {
                                        // The artwork is copied into a separate buffer, and the
                                        // service stream is disposed in finally even if the copy
                                        // fails.
                                        file.CopyTo(ms);
                                        ms.Position = 0;

                                        byte[] buffer = ms.ToArray();
                                        e.Response.Data = new byte[buffer.Length];
                                        Array.Copy(buffer, e.Response.Data, buffer.Length);
                                    }
                                    finally
                                    {
                                        if (file != null)
                                        {
                                            file.Dispose();
                                        }
                                        file = null;
                                    }

                                }

                            }
                            else
                            {
                                e.Response.Data = new byte[] { };
                            }
                            break;
                        }
                    case "GetArtwork2":
                        {
                            String artist = e.Command.Items["artist"];
                            String album = e.Command.Items["album"];
                            String name = e.Command.Items["name"];
                            bool thumb = Boolean.Parse(e.Command.Items["thumb"]);
                            e.Response.Data = new byte[] { };
                            // The cast throws InvalidCastException if GetArtwork2 returns a stream
                            // that is not a MemoryStream.
                            var stream = (MemoryStream)service.GetArtwork2(Session.Current.SecurityToken.ToString(), artist, album, name, thumb);
                            // Only streams longer than 1000 bytes are returned; an 800-byte
                            // stream, for example, leaves Data as the empty array set above.
                            if (stream != null && stream.Length > 1000)
                            {
                                e.Response.Data = stream.ToArray();
                            }

                            break;
                        }
                    case "ClearArtworkCache":
                        {
                            bool ret = service.ClearArtworkCache(Session.Current.SecurityToken.ToString());
                            e.Response.SetData<bool>(ret);
                            break;
                        }
                    case "CreateMix":
                        {
                            // Numeric and boolean arguments arrive as strings in Items; e.g. a
                            // count of "25" parses to 25, while "" throws FormatException.
                            int count = int.Parse(e.Command.Items["count"]);
                            int style = int.Parse(e.Command.Items["style"]);
                            int variety = int.Parse(e.Command.Items["variety"]);
                            bool mixgenre = bool.Parse(e.Command.Items["mixgenre"]);
                            string seeds = e.Command.Items["seeds"];
                            int rejectsize = int.Parse(e.Command.Items["rejectsize"]);
                            MixResult[] result2 = service.CreateMix(Session.Current.SecurityToken.ToString(), count, style, variety, mixgenre, seeds, rejectsize);
                            e.Response.SetData<MixResult[]>(result2);
                            break;
                        }
                    // Both command names share one handler.
                    case "StreamFile":
                    case "StreamFile2":
                        {
                            string file = e.Command.Items["track"];
                            string album = e.Command.Items["album"];
                            string artist = e.Command.Items["artist"];
                            int bitrate = int.Parse(e.Command.Items["bitrate"]);
                            int start = int.Parse(e.Command.Items["start"]);

                            var req = new StreamFileRequest
                            {
                                Album = album,
                                Artist = artist,
                                Quality = bitrate,
                                StartPos = start,
                                Title = file,
                                Token = Session.Current.SecurityToken,
                            };

                            //Get Current with same request.
                            var info = RelayProcessor.UploadLocker.GetCurrent(req);
                            // With no current upload, file info is fetched from the service, its
                            // error fields are cleared and the upload starts on a background
                            // thread. The response carries this info right away, without waiting
                            // for the upload.
                            if (info == null)
                            {

                                TrackInMemDbItem track;
                                info = service.GetStreamFileInfo(file, req.Album, req.Artist, req.StartPos, req.Quality, out track);
                                // The token text comes from the request, which holds the session
                                // token.
                                info.Token = req.Token.ToString();
                                info.ErrorMessage = string.Empty;
                                info.ErrorType = string.Empty;

                                Logging.LogInfo(ClassName, "_client_OnCommand", string.Format("File {3} Info size: {0}. Request start pos: {1}. IsComplete? {2}", info.FileSize, req.StartPos, info.IsComplete, info.OutFile));

                                //Start upload in background thread.
                                RunUploadFileThread(req, info, track);

                            }
                            else
                            {
                                info.IsUploading = true; //there is already a current upload going so make sure it has finished before try next file.
                            }
                            e.Response.SetData<StreamFileInfo>(info);
                            break;
                        }
                    case "GetPreview":
                        {
                            // A non-numeric id throws here and becomes an exception response.
                            long id = long.Parse(e.Command.Items["id"]);
                            Stream file = service.GetPreview(Session.Current.SecurityToken.ToString(), id);
                            if (file != null)
                            {
                                try
                                {
                                    byte[] buffer;
                                    // The whole preview is buffered in memory before being copied
                                    // into Response.Data.
                                    using (MemoryStream ms = new MemoryStream()) { file.CopyTo(ms); buffer = ms.ToArray(); }
                                    int bytesRead = buffer.Length;

                                    Logging.LogInfo(ClassName, "_client_OnCommand", string.Format("Preview size is {0} bytes.", bytesRead));

                                    //Seems due to serialization issues with web sockets, 
                                    //it is necessary to create a new array and copy instead of just using bytesRead in new.
                                    e.Response.Data = new byte[bytesRead];
                                    Array.Copy(buffer, e.Response.Data, bytesRead);
                                }
                                finally
                                {
                                    if (file != null)
                                    {
                                        file.Dispose();
                                    }
                                    file = null;
                                }

                            }
                            else
                            {
                                e.Response.Data = new byte[100];
                            }
                            break;
                        }
                }



            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message, ex);
                e.Response.SetException(ex);
            }

        }


        public override void Close()
        {
            // The flag is set before disposing so that the resulting Closed event counts as
            // expected.
            isCloseExpected = true;
            if (_client != null)
            {
                _client.Dispose();
            }
        }

        public override void Dispatch()
        {
        }

        /// <summary>
        /// Dispose is the same operation as Close.
        /// </summary>
        public override void Dispose()
        {
            Close();
        }
    }
}
