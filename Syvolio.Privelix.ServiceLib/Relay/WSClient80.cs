/*
 * Maintains a relay WebSocket on which the server sends binary commands and the client answers
 * them. Create builds an instance whose constructor resolves the socket URL, opens the socket and
 * waits for the Opened event. Create then sends an encrypted authorization and keeps the instance
 * only if the server answers "OK". After that, a timer pings the server periodically, and the text
 * handler releases each ping wait when a pong arrives. Binary frames are decoded into commands and
 * passed to OnCommand subscribers, and their responses or an error response are sent back. Socket
 * errors, closure and failed pings surface through OnFailed and OnClosed.
 */
using Enterprise.Diagnostics;
using Syvolio.HomeDJ.Client.Shared;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.ServiceModel.Exceptions;
using Syvolio.HomeDJ.ServiceModel.RelayContracts;
using System.Security;
using Enterprise.Net;
using Syvolio.HomeDJ.Client.Shared.Net;
using System.Net.Http;
using SuperSocket.ClientEngine;
using Syvolio.HomeDJ.Extensions;
using WebSocket4Net;
using Syvolio.HomeDJ.Client;
using Proxy = Enterprise.Net.Proxy;
using Syvolio.Privelix.Client.Interfaces;
using Syvolio.HomeDJ.Client.UnEncrypted;

namespace Syvolio.Privelix.ServiceLib.Relay
{
    public class WSClient80 : WSClientBase
    {
        /// <summary>
        /// Shared by all instances: the last URL the lookup returned, used as the fallback when a
        /// later lookup fails.
        /// </summary>
        private static string _lastBestKnownWebSocketUrl = null;
        /// <summary>
        /// Set by Authorize and appended to every ping.
        /// </summary>
        private Guid _token;
        /// <summary>
        /// Latest text reply or socket status written by the handlers; Authorize reads it after
        /// RequestEvent fires and treats "OK" as success or returns the text as the error.
        /// </summary>
        private string _lastMsg;
        private Timer _pingTimer;
        /// <summary>
        /// Created for each ping and set when a reply starting with "pong_" arrives; it is null
        /// between pings, so a late pong sets nothing.
        /// </summary>
        private ManualResetEvent _pingEvent;
        private AutoResetEvent _openedEvent;

        /// <summary>
        /// Does all connection setup and blocks until the socket opens or the timeout passes, so it
        /// throws instead of returning an unopened client.
        /// </summary>
        private WSClient80(string who) :base()
        {
            {
                string socketUri = null;

                try
                {
                    using (var wsWebApiClient = new WebApiClient<IUtilsController>())
                    {
                        socketUri = wsWebApiClient.Api.GetWebSocketUrl();
                        if (String.IsNullOrWhiteSpace(socketUri))
                        {
                            // An empty URL counts as a failure, so it reaches the catch below and
                            // the cached URL is tried.
                            throw new ArgumentException("GetWebSocketUrl returned nothing.");
                        }
                        _lastBestKnownWebSocketUrl = socketUri;
                    }
                }
                catch (Exception e)
                {
                    Logging.LogError("Failed to get Web Socket URL. " + e.Message + ". Last known Url is '" + _lastBestKnownWebSocketUrl + "'", e);
                    // With no earlier successful lookup there is nothing to fall back to, so the
                    // original error propagates.
                    if (string.IsNullOrEmpty(_lastBestKnownWebSocketUrl))
                    {                        
                        throw;
                    }
                    socketUri = _lastBestKnownWebSocketUrl;
                }

                Logging.LogInfo("WS URL IS: " + socketUri);
                _client = new WebSocket(socketUri, string.Empty, ClientSettings.Current.WebSocket80Version);
				if(Uri.TryCreate(socketUri, UriKind.Absolute, out var socketWsUri)) {
					AnalyticsTransport = socketWsUri.Scheme == "wss" ? "wss" : socketWsUri.Scheme == "ws" ? "ws" : "unknown";
				}
                if (Proxy.IsInititalized && Proxy.ProxyUri != null)
                {
                    HomeServerServicesClient.LogPortOpeningProcess(0, String.Empty, String.Empty, 80, $"{who} - SETUP WEBSOCKET WITH PROXY '{Proxy.ProxyUri}' '{Proxy.ProxyAddress}");
                    var proxyConnector /* setup for Http(s) */ = new MyHttpConnectProxy(new IPEndPoint(Proxy.ProxyAddress, Proxy.ProxyUri.Port));
                    _client.Proxy = proxyConnector;
                }

                _client.Error += webSocketClient_Error;
                _client.Closed += webSocketClient_Closed;
                _client.DataReceived += webSocketClient_DataReceived;
                _client.MessageReceived += webSocketClient_MessageReceived;
                // Handlers are attached before Open so that no early event is missed.
                _client.Opened += (sender, e) => {
                    try
                    {
                        _openedEvent?.Set();
                        HomeServerServicesClient.LogPortOpeningProcess(0, "RELAY", "OPENED", 80, socketUri);
                    }
                    catch (Exception exc)
                    {
                        Logging.LogError("WSS 80 Open Event failed with error: " + exc.Message, exc);
                    }
                };

                // Stored in the field so the Opened handler can reach it; after this block the
                // event is disposed, and a later Open signal lands in that handler's catch.
                using (var r = _openedEvent = new AutoResetEvent(false))
                {
                    // Open runs on a background task so this thread can bound the wait; errors
                    // from Open are only logged, and the wait below then times out.
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            _client.Open();
                        }
                        catch (Exception e)
                        {
                            Logging.LogError("Failed to open Web Socket connection. " + e.Message, e);
                        }                            
                    });
                                            
                    Thread.Sleep(2000);
                    // An AutoResetEvent stays signalled until it is waited on, so an open that
                    // completes during the sleep is still seen. The total wait is 2000 ms plus
                    // WebSocket80OpenTimeoutMs; on timeout the partly built client is disposed
                    // before throwing.
                    if (!_openedEvent.WaitOne(ClientSettings.Current.WebSocket80OpenTimeoutMs))
                    {
                        Dispose();
                        throw new TimeoutException("Timeout after " + ClientSettings.Current.WebSocket80OpenTimeoutMs + " ms. while trying to connect to: " + socketUri);
                    }
                }

                // Keep-alive: each tick sends the token in a ping and waits for the pong; the
                // first tick comes after one WebSocketKeepAliveInterval.
                _pingTimer = new Timer(state =>
                {
                    try
                    {
                        using (var e = _pingEvent = new ManualResetEvent(false))
                        {
                            _client.Send("ping_" + _token.ToString());
                            // A missing pong is turned into an exception so that it takes the
                            // failure path below.
                            if (!_pingEvent.WaitOne(ClientSettings.Current.WebSocketKeepAliveTimeoutMs))
                            {
                                throw new TimeoutException("Ping timeout after " + ClientSettings.Current.WebSocketKeepAliveTimeoutMs + " ms.");
                            }
                        }
                    }
                    catch (TaskCanceledException) {
                        return; // OK
                    }
                    catch (OperationCanceledException)
                    {
                        return; // OK
                    }
                    catch (Exception e)
                    {
                        // Reports the failure, then stops the timer so pinging ends after the
                        // first missed pong; errors are swallowed so the timer callback never
                        // throws.
                        try
                        {
                            onFailed(new SuperSocket.ClientEngine.ErrorEventArgs(e));
                        }
                        catch { }

                        // prep to cancel the ping
                        try
                        {
                            _pingTimer.Dispose();
                        }
                        catch { }
                        _pingTimer = null;
                    }
                    finally
                    {
                        _pingEvent = null;
                    }
                }, null, ClientSettings.Current.WebSocketKeepAliveInterval, ClientSettings.Current.WebSocketKeepAliveInterval);
            }
            Logging.LogInfo($"Keep alive interval: {ClientSettings.Current.WebSocketKeepAliveInterval}");


        }

        /// <summary>
        /// Stops the keep-alive when the base Dispose runs; any error here is swallowed.
        /// </summary>
        protected override void OnDisposed() {
            try
            {
                _pingTimer.Dispose();
                _pingTimer = null;
            }
            catch { }
        }

        /// <summary>
        /// Connects, then authorizes, and disposes the connection on any failure, so callers never
        /// receive an unauthorized instance.
        /// </summary>
        public static WSClient80 Create(string who, Guid token)
        {
            var c = new WSClient80(who);

            string errMsg;
            try
            {
                errMsg = c.Authorize(token);
            }
            catch
            {
                c.Dispose();
                throw;
            }
            // Authorize returns an empty string on success; any other text is the reason for
            // failure, such as a timeout message.
            if (!String.IsNullOrEmpty(errMsg))
            {
                c.Dispose();
                throw new AuthenticationFailedException(errMsg);
            }
            return c;
        }

        private string Authorize(Guid token)
        {
            _token = token;
            var authMsg = new WebSocketAuthorizationRequest { Token = token, RequestTime = DateTime.Now }.Encrypt();

			// A fresh event replaces RequestEvent for this request; the text, error and close
			// handlers all set it, so the wait ends at the first reply or at a socket failure.
			using (var trigger = RequestEvent = new AutoResetEvent(false))
			{
				// Cleared first so that an earlier reply is not mistaken for the answer.
				_lastMsg = string.Empty;
                if (_client.State == WebSocketState.Open)
                {
                    _client.Send(authMsg);
                }
                else
                {
                    throw new InvalidOperationException($"WebSocket is not connected. Current State is: {_client.State}");
                }

                // Waits up to 60 seconds; on timeout the message includes the last text seen.
                if (!RequestEvent.WaitOne(60 * 1000))
				{
					RequestEvent = null;
					return $"Timeout while authorizing {token}. Last Message: {_lastMsg}";
				}
				RequestEvent = null;
			}

			// Only the exact reply "OK" means success; an error or "Closed" status also ends up
			// here and is returned as the reason.
			if (_lastMsg != "OK")
			{
				return _lastMsg;
			}

            return string.Empty;
        }

        /// <summary>
        /// Records the error for a waiting Authorize, wakes it, and forwards the error to OnFailed
        /// subscribers.
        /// </summary>
        private void webSocketClient_Error(object sender, SuperSocket.ClientEngine.ErrorEventArgs e)
        {
            _lastMsg = $"Socket Error: {e.Exception.Message}";
            RequestEvent?.Set();
            onFailed(e);
        }

        /// <summary>
        /// A waiting Authorize returns "Closed", then OnClosed fires.
        /// </summary>
        void webSocketClient_Closed(object sender, EventArgs e)
        {
            _lastMsg = $"Closed";
            RequestEvent?.Set();
            onClose(e);            
        }

        void webSocketClient_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            try
            {
                System.Console.WriteLine("Message recevied:" + e.Message);
                var message = e.Message;
                // Pongs only release the ping wait and never touch _lastMsg, so they cannot be
                // taken as an authorization answer.
                if (message.StartsWith("pong_"))
                {                    
                    _pingEvent?.Set();
                    // If the server rejects the token during keep-alive, this is reported as a
                    // security failure and the connection is torn down.
                    if (message == "pong_Authorization failed")
                    {
                        try
                        {
                            Logging.LogError("Keep alive failed. Received error from server: " + message);
                            onFailed(new SuperSocket.ClientEngine.ErrorEventArgs(new SecurityException("KeepAlive failed: " + message)));
                            Dispose();
                        }
                        catch { }
                    }
                    return;
                }
                _lastMsg = message;
                RequestEvent?.Set();
            }
            catch (Exception x)
            {
                _lastMsg =$"Failed to set trigger: {x.Message}";
                return;
            }
        }

        void webSocketClient_DataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
				_lastMsg = "BIN Data";
                var responseId = Guid.Empty;
                var cmdName = string.Empty;
                byte[] resp =  null;
                try
                {
                    if (e.Data == null)
                        throw new InvalidDataException("Received no data");

                    // If decoding throws, responseId is still empty and no error response can be
                    // addressed.
                    var req = new WebSocketCommand().FromBytes(e.Data, Class1.Sec2) as WebSocketCommand;
                    responseId = req.RequestID;
                    cmdName = req.Command;

                    var cmd = new WebSocketRelayCommand { Command = req };
                    // Subscribers fill cmd.Response synchronously; with no subscriber or no
                    // response, an error is sent back instead.
                    onCommand(cmd);

                    if (cmd.Response != null)
                        resp = cmd.Response.ToByteArray();

                    if (resp == null)
                        throw new InvalidDataException($"No response found for request: {responseId} command: {cmdName}");
                }
                catch (Exception x)
                {
                    // The error is sent only when the request ID is known, for example
                    // "#InvalidDataException:No response found ..." for an unanswered command.
                    if (responseId != Guid.Empty)
                    {
                        var wsr = new WebSocketResponse(responseId);
                        wsr.ErrorMessage = ("#" + x.GetName() + ":" + x.Message);
                        Logging.LogError("Command " + cmdName + " failed. Sending " + wsr.ErrorMessage);
                        resp = wsr.ToByteArray();
                    }
                }
                // resp stays null only when decoding failed, and then nothing is sent.
                if (resp != null)
                {
                    if (_client.State == WebSocketState.Open)
                    {
                        _client.Send(resp, 0, resp.Length);
                    }
                    else
                    {
                        throw new InvalidOperationException($"WebSocket is not connected. Current State is: {_client.State}");
                    }
                }
            }
            catch (Exception x)
            {
                // Any send failure, including a socket that is no longer open, is reported and
                // ends this client.
                onFailed(new SuperSocket.ClientEngine.ErrorEventArgs(x));
                this.Dispose();
            }
        }
    }

    /// <summary>
    /// Owns the socket and request event, raises the client events, and tears both down.
    /// </summary>
    public class WSClientBase : IDisposable
    {
        protected WebSocket _client;
		/// <summary>
		/// Set by handlers when a reply arrives for a waiting request; subclasses replace it for
		/// each request.
		/// </summary>
		protected AutoResetEvent RequestEvent = new AutoResetEvent(false);
		public string AnalyticsTransport { get; protected set; } = "unknown";


        public event EventHandler<WebSocketRelayCommand> OnCommand;

        public event EventHandler<SuperSocket.ClientEngine.ErrorEventArgs> OnFailed;

        protected void onFailed(SuperSocket.ClientEngine.ErrorEventArgs e)
        {
            if (OnFailed != null)
                OnFailed(this, e);
        }

        protected void onCommand(WebSocketRelayCommand e)
        {
            if (OnCommand != null)
                OnCommand(this, e);
        }

        public event EventHandler OnClosed;
        protected void onClose(EventArgs e)
        {
            if (OnClosed != null)
                OnClosed(this, e);
        }

        protected virtual void OnDisposed()
        {
        }

        /// <summary>
        /// Releases the request event, closes the socket, then calls the subclass hook. Each step
        /// swallows its own errors and the fields are nulled, so a second call finds nothing to
        /// close.
        /// </summary>
        public void Dispose()
        {
            try
            {
                RequestEvent?.Dispose();
            }
            catch
            {
            }
            finally
            {
                RequestEvent = null;
            }

            try
            {                
                _client?.Close();
            }
            catch {
            }
            _client = null;
            OnDisposed();
        }
    }
}
