/*
 * Opens a WebSocket4Net connection to the relay host on a given port, authorizes it with an
 * encrypted token request, and then serves binary command frames. The private constructor
 * connects, first through the configured proxy when one is set, and retries once without it after
 * a 60-second timeout. Create then runs Authorize, which sends the request and blocks until a text
 * message, an error or a close event stores _lastMsg and releases RequestEvent. After that, each
 * binary frame is decoded into a command and handed to onCommand to get a response, and the
 * encoded response is sent back on the same socket.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Enterprise.Diagnostics;
using SuperSocket.ClientEngine;
using Syvolio.HomeDJ.ServiceModel.RelayContracts;
using WebSocket4Net;
using Class1 = Syvolio.HomeDJ.Configuration.Class1;
using CommonProxy = Syvolio.HomeDJ.Client.Shared.CommonProxy;
using ExceptionExt = Syvolio.HomeDJ.Client.UnEncrypted.ExceptionExt;
using HomeServerServicesClient = Syvolio.HomeDJ.Client.Shared.HomeServerServicesClient;
using MyHttpConnectProxy = Syvolio.HomeDJ.Client.Shared.Net.MyHttpConnectProxy;
using MyThread = Syvolio.HomeDJ.Client.Shared.MyThread<int>;
using Proxy = Enterprise.Net.Proxy;
using ProxyUtility = Syvolio.HomeDJ.Client.Shared.ProxyUtility;
using RequestUrls = Syvolio.HomeDJ.Client.UnEncrypted.RequestUrls;
using WebSocketAuthorizationRequestExt = Syvolio.HomeDJ.Configuration.WebSocketAuthorizationRequestExt;
using WebSocketCommandExt = Syvolio.HomeDJ.Extensions.WebSocketCommandExt;
using WebSocketResponseExt = Syvolio.HomeDJ.Extensions.WebSocketResponseExt;
using ErrorEventArgs = SuperSocket.ClientEngine.ErrorEventArgs;
using WebSocketState = WebSocket4Net.WebSocketState;
using WebSocketVersion = WebSocket4Net.WebSocketVersion;
using Syvolio.HomeDJ.ServiceModel.Exceptions;

namespace Syvolio.Privelix.ServiceLib.Relay
{
    public class WSClient : WSClientBase
    {
        private static String ClassName = "WSClient";

        /// <summary>
        /// Last text message or status text written by the event handlers and shared with
        /// Authorize, which reads it after RequestEvent is released: "OK" from the server means
        /// success, and anything else becomes the error text.
        /// </summary>
        private string _lastMsg;

        private int _port;

        /// <summary>
        /// Blocks the caller until the socket opens or every attempt times out; on a timeout the
        /// instance is disposed before TimeoutException is thrown, so the caller gets no
        /// half-connected client.
        /// </summary>
        private WSClient(string who, WebSocketVersion version, int port)
        {
            this.AnalyticsTransport = "ws";
            this._port = port;
            HomeServerServicesClient.LogPortOpeningProcess(0, string.Empty, string.Empty, port, string.Format("{0} - WEBSOCKET SETUP", who));
            ProxyUtility.Init();

            // The socket uses an empty subprotocol and the requested version; Create passes
            // Rfc6455.
            _client = new WebSocket(string.Format("ws://{0}:{1}/", RequestUrls.WSS_HOST, port), string.Empty, version);

            // Both checks are needed because the proxy endpoint combines ProxyAddress with the
            // port taken from ProxyUri.
            if (Proxy.IsInititalized && Proxy.ProxyUri != null)
            {
                HomeServerServicesClient.LogPortOpeningProcess(0, string.Empty, string.Empty, port, string.Format("{0} - SETUP WEBSOCKET WITH PROXY '{1}' '{2}", who, Proxy.ProxyUri, Proxy.ProxyAddress));
                _client.Proxy = new MyHttpConnectProxy(new IPEndPoint(Proxy.ProxyAddress, Proxy.ProxyUri.Port));
            }

            // Handlers are attached before Open so that an error, close or frame raised while
            // connecting is not missed.
            _client.Error += new EventHandler<ErrorEventArgs>(webSocketClient_Error);
            _client.Closed += new EventHandler(webSocketClient_Closed);
            _client.DataReceived += new EventHandler<DataReceivedEventArgs>(webSocketClient_DataReceived);
            _client.MessageReceived += new EventHandler<MessageReceivedEventArgs>(webSocketClient_MessageReceived);

            #region TRY Default Connection

            bool timeout = false;
            using (AutoResetEvent OpenedEvent = new AutoResetEvent(false))
            {
                // This handler can fire after the using block has disposed OpenedEvent, for
                // example when Open completes just after the 60 s wait expires, so
                // ObjectDisposedException is swallowed.
                _client.Opened += (sender, e) =>
                {
                    HomeServerServicesClient.LogPortOpeningProcess(0, RequestUrls.WSS_HOST, string.Empty, port, "Opening Web Socket Connection");
                    try
                    {
                        OpenedEvent.Set();
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                };
                // Open runs on its own thread so that this thread can bound the wait with WaitOne.
                new MyThread("WSClient_Open", arg => _client.Open()).Start(0);

                // The wait is 60000 ms. Without a proxy there is nothing to fall back to, so the
                // client is disposed and the constructor throws; with a proxy only the flag is
                // set, and the retry runs after this event has been disposed.
                if (!OpenedEvent.WaitOne(60000))
                {
                    if (Proxy.ProxyUri == null)
                    {
                        Dispose();
                        throw new TimeoutException(string.Format("Timeout while trying to connect to {0}", port));
                    }
                    timeout = true;

                    //If using Proxy and timeout, then Dispose and start over without a proxy.
                }
            }
            #endregion

            // Fallback path: the proxied socket is disposed, and a fresh WebSocket with no Proxy
            // set is wired the same way and given one more 60 s window.
            if (timeout && Proxy.ProxyUri != null)
            {
                HomeServerServicesClient.LogPortOpeningProcess(0, string.Empty, string.Empty, port, "RELAY WITH PROXY TIMEOUT");
                Dispose();

                #region TIMEOUT with PROXY, Try again WITHOUT PROXY
                using (AutoResetEvent OpenedEvent = new AutoResetEvent(false))
                {
                    HomeServerServicesClient.LogPortOpeningProcess(0, string.Empty, string.Empty, port, "STARTING RELAY WITHOUT PROXY");
                    // _client is replaced, so every later call on this instance uses the direct
                    // connection.
                    _client = new WebSocket(string.Format("ws://{0}:{1}/", RequestUrls.WSS_HOST, port), string.Empty, version);
                    _client.Error += new EventHandler<ErrorEventArgs>(webSocketClient_Error);
                    _client.Closed += new EventHandler(webSocketClient_Closed);
                    _client.DataReceived += new EventHandler<DataReceivedEventArgs>(webSocketClient_DataReceived);
                    _client.MessageReceived += new EventHandler<MessageReceivedEventArgs>(webSocketClient_MessageReceived);
                    _client.Opened += (sender, e) =>
                    {
                        try
                        {
                            OpenedEvent.Set();
                        }
                        catch (ObjectDisposedException)
                        {
                        }
                    };
                    new MyThread("WSClient_Open2", arg =>
                    {
                        HomeServerServicesClient.LogPortOpeningProcess(0, RequestUrls.WSS_HOST, string.Empty, port, "Opening Web Socket Connection");
                        _client.Open();
                    }).Start(0);

                    if (!OpenedEvent.WaitOne(60000))
                    {
                        Dispose();
                        throw new TimeoutException(string.Format("Timeout while trying to connect to {0}", port));
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Connects and then authorizes with the given token. Any non-empty text from Authorize,
        /// including its timeout text, disposes the client and is thrown as
        /// AuthenticationFailedException; a connect timeout propagates from the constructor.
        /// </summary>
        public static WSClient Create(string who, int port, Guid token)
        {
            WSClient client = new WSClient(who, WebSocketVersion.Rfc6455, port);
            string message = client.Authorize(token);
            if (!string.IsNullOrEmpty(message))
            {
                //Get Error Message
                client.Dispose();
                throw new AuthenticationFailedException(message);
            }
            return client;
        }

        /// <summary>
        /// Returns an empty string on success and an error text otherwise; throws
        /// InvalidOperationException if the socket is not open when the request is sent.
        /// </summary>
        private string Authorize(Guid token)
        {

            WebSocketAuthorizationRequest request = new WebSocketAuthorizationRequest
            {
                Token = token,
                RequestTime = DateTime.Now,
            };

            // The request carries the token and the local send time and goes out as encrypted
            // text.
            string value = WebSocketAuthorizationRequestExt.Encrypt(request);

            // The error, close and message handlers set RequestEvent. It is assigned before the
            // send so that a reply arriving at once is not lost, and it is nulled before disposal
            // so that later handlers skip it.
            using (this.RequestEvent = new AutoResetEvent(false))
            {
                // Cleared so that text left over from the connection phase is not read as the
                // reply.
                this._lastMsg = string.Empty;
                if (_client.State == WebSocketState.Open)
                {
                    this._client.Send(value);
                }
                else
                {
                    throw new InvalidOperationException(string.Format("WebSocket is not connected. Current State is: {0}", _client.State));
                }
                // On timeout the returned text includes whatever _lastMsg holds, e.g. "BIN Data"
                // if only a binary frame arrived, because binary frames do not release the wait.
                if (!this.RequestEvent.WaitOne(60000))
                {
                    this.RequestEvent = null;
                    return string.Format("Timeout while authorizing {0}. Last Message: {1}", token, this._lastMsg);
                }
                this.RequestEvent = null;
            }
            // Example: a reply of "OK" gives an empty string, while "Closed", "Socket Error: ..."
            // or any other server text is returned unchanged.
            if ("OK" != this._lastMsg)
            {
                return this._lastMsg;
            }
            return string.Empty;
        }

        /// <summary>
        /// Records the error so that a pending Authorize wakes and returns it, then forwards the
        /// error to onFailed.
        /// </summary>
        private void webSocketClient_Error(object sender, ErrorEventArgs e)
        {
            this._lastMsg = string.Format("Socket Error: {0}", e.Exception.Message);
            this.RequestEvent?.Set();
            onFailed(e);
        }

        /// <summary>
        /// Records the close so that a pending Authorize wakes with "Closed", then forwards to
        /// onClose.
        /// </summary>
        private void webSocketClient_Closed(object sender, EventArgs e)
        {
            this._lastMsg = "Closed";
            this.RequestEvent?.Set();
            onClose(e);
        }

        /// <summary>
        /// Text frames act only as authorization replies: they store the text and release a waiting
        /// Authorize.
        /// </summary>
        private void webSocketClient_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            try
            {
                this._lastMsg = e.Message;
                if (this.RequestEvent != null)
                {
                    this.RequestEvent.Set();
                }
            }
            catch (Exception ex)
            {
                this._lastMsg = string.Format("Failed to set trigger: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Binary frames carry relay commands. Failures while decoding or handling are answered
        /// with an error response when the request id is known. A send on a socket that is not
        /// open, or any other failure outside the inner try, reaches the outer catch, which reports
        /// onFailed and disposes the client.
        /// </summary>
        private void webSocketClient_DataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                // Marks that binary traffic arrived; unlike text, this does not release
                // RequestEvent.
                this._lastMsg = "BIN Data";

                // Declared outside the inner try so the catch can still address an error response;
                // Guid.Empty means the frame was never decoded.
                Guid requestId = Guid.Empty;
                string cmd = string.Empty;
                byte[] data = null;

                try
                {
                    if (e.Data == null)
                    {
                        throw new InvalidDataException("Received no data");
                    }

                    Logging.LogInfo(ClassName, "webSocketClient_DataReceived", string.Format("Received {0} bytes", e.Data.Length));

                    //De-serialize
                    WebSocketCommand command = WebSocketCommandExt.FromBytes(new WebSocketCommand(), e.Data, Class1.Sec2);
                    // Captured right after decoding so that any later failure can still be
                    // answered with this id.
                    requestId = command.RequestID;
                    cmd = command.Command;

                    Logging.LogInfo(ClassName, "webSocketClient_DataReceived", string.Format("Received Command {0}", command.Command));

                    WebSocketRelayCommand relayCommand = new WebSocketRelayCommand
                    {
                        Command = command,
                    };
                    // Handlers of onCommand are expected to fill relayCommand.Response. Response
                    // is read as soon as the call returns, so it must be set synchronously.
                    onCommand(relayCommand);

                    if (relayCommand.Response != null)
                    {
                        data = WebSocketResponseExt.ToByteArray(relayCommand.Response);
                    }

                    // A null Response is treated as an error, which the catch below turns into an
                    // error response.
                    if (data == null)
                    {
                        throw new InvalidDataException(string.Format("No response found for request: {0} command: {1}", requestId, cmd));
                    }
                }
                catch (Exception ex)
                {
                    Logging.LogError(string.Format("WebSocket failed to process command: {0}. Error: {1}", cmd, ex.Message), ex);
                    // Without a request id nothing is sent, e.g. for an empty or undecodable
                    // frame; the failure is only logged.
                    if (requestId != Guid.Empty)
                    {
                        // The error text is "#", then the name that ExceptionExt.GetName returns,
                        // then ":" and the exception message.
                        data = WebSocketResponseExt.ToByteArray(new WebSocketResponse(requestId)
                        {
                            ErrorMessage = "#" + ExceptionExt.GetName(ex) + ":" + ex.Message,
                        });
                    }
                }


                if (data != null)
                {
                    if (_client.State == WebSocketState.Open)
                    {
                        _client.Send(data, 0, data.Length);
                    }
                    else
                    {
                        throw new InvalidOperationException(string.Format("WebSocket is not connected. Current State is: {0}", _client.State));
                    }

                }



            }
            catch (Exception ex)
            {
                // Any failure reaching here ends the connection: listeners are told through
                // onFailed, and the client is disposed.
                Logging.LogError(ex.Message, ex);
                this.onFailed(new ErrorEventArgs(ex));
                this.Dispose();
            }
        }
    }

}
